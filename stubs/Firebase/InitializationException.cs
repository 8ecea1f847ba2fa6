// Stand-in for the Firebase Unity SDK's Firebase.InitializationException and InitResult. See README.md.
namespace Firebase
{
    public enum InitResult
    {
        Success,
        FailedMissingDependency,
    }

    public class InitializationException : System.Exception
    {
        public InitResult InitResult { get; private set; }

        public InitializationException(InitResult result, string message) : base(message)
        {
            InitResult = result;
        }
    }
}
