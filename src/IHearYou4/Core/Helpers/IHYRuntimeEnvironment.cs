namespace DORRAVEL.IHearYou4.Core.Helpers
{
    /// <summary>
    /// Reports the runtime environment. GetEnvironment always yields Production, and the private
    /// constructor means instances come only from that factory.
    /// </summary>
    public class IHYRuntimeEnvironment
    {
        public static IHYRuntimeEnvironment GetEnvironment()
	    {
	        return new IHYRuntimeEnvironment(RuntimeEnvironment.Production);
	    }

	    private IHYRuntimeEnvironment(RuntimeEnvironment currentRuntimeEnvironment)
        {
            CurrentRuntimeEnvironment = currentRuntimeEnvironment;
        }

        public RuntimeEnvironment CurrentRuntimeEnvironment { get; }
    }
}
