namespace Agilent.MicroArrayScanner.SubSysLib
{
    //Use Locking the subsystem in order to be thread safe.
    //ScannEnv is reentrant
    public class SSLockClass
    {
        //Threadname = Owner of the lock
        public string LockID { get; set; }

        //Reference count used if locking is reentrant for same thread
        public uint ReferenceCount { get; set; }

        public SSLockClass()
        {
            LockID = "";
            ReferenceCount = 0;
        }

        // Reset the lock state
        public void Reset()
        {
            LockID = "";
            ReferenceCount = 0;
        }
    }

}
