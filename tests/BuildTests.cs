using System.Reflection;
using Xunit;

public class BuildTests
{
    [Fact]
    public void CoreAssembliesLoad()
    {
        foreach (var name in new[] { "UtilLib", "LogLib", "CommLib", "DataProcLib", "ExtDataLib", "SubSysLib", "SystemLib", "HWTestLib" })
            Assert.NotNull(Assembly.Load(name));
    }
}
