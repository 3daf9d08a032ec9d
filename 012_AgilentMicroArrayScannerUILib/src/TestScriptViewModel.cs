using System.Collections.ObjectModel;
using System.IO;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// One node of a test-script tree (self test, HW Test tab): a test group (a folder, or a group
    /// named in ScriptList.csv) holding its tests, or one test script. A group runs its tests in
    /// the order they were added.
    /// </summary>
    public class TestScriptViewModel
    {
        private readonly string m_Path;

        public TestScriptViewModel(string path, bool isTestGroup)
            : this(path, isTestGroup, string.Empty)
        {
        }

        /// <summary>
        /// pathKey, when given, is "&lt;script folder&gt;_&lt;script name&gt;" of a script listed
        /// under a group that is not its own folder.
        /// </summary>
        public TestScriptViewModel(string path, bool isTestGroup, string pathKey)
        {
            m_Path = path;
            IsTestGroup = isTestGroup;
            PathKey = pathKey;
            Name = isTestGroup ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
            Children = new ObservableCollection<TestScriptViewModel>();
        }

        public string Name
        {
            get;
            private set;
        }

        public bool IsTestGroup
        {
            get;
            private set;
        }

        public string PathKey
        {
            get;
            private set;
        }

        /// <summary>
        /// The group this test belongs to (set by the group's Initialize); null for a group.
        /// </summary>
        public TestScriptViewModel Parent
        {
            get;
            private set;
        }

        public ObservableCollection<TestScriptViewModel> Children
        {
            get;
            private set;
        }

        /// <summary>
        /// The script path the engine runs. A built-in script runs the class named after the last
        /// folder and the file name of this path, so a script with a path key is placed in its own
        /// folder beside the group folder: group "B" of set "S" listing "A\t.cs" gives S\A\t.cs.
        /// </summary>
        public string ScriptPath
        {
            get
            {
                if (string.IsNullOrEmpty(PathKey))
                {
                    return m_Path;
                }
                string scriptFolder = PathKey.Substring(0, PathKey.Length - Path.GetFileNameWithoutExtension(m_Path).Length - 1);
                return Path.GetDirectoryName(Path.GetDirectoryName(m_Path)) + "\\" + scriptFolder + "\\" + Path.GetFileName(m_Path);
            }
        }

        /// <summary>
        /// Links the tests of this group to it; called again after tests are added.
        /// </summary>
        public void Initialize()
        {
            foreach (TestScriptViewModel test in Children)
            {
                test.Parent = this;
            }
        }
    }
}
