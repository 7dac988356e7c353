// Stand-in for exnAppInterfaces (the application's interface to add-ins): nothing here sets Intfc.
namespace exnAppInterfaces
{
    public interface IMeasurement { }

    public abstract class AppInterfaceBase
    {
        public static AppInterfaceBase Intfc { get; protected set; }

        public abstract void MsrmntSaved(IMeasurement msrmnt);
    }
}
