// Stand-in for the Firebase Unity SDK's Firebase.InitializationException and InitResult. See README.md.
namespace Firebase
{
    public enum InitResult
    {
    }

    public class InitializationException : System.Exception
    {
        public InitResult InitResult { get; private set; }
    }
}
