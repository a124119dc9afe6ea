// Stand-in for Xamarin.Android's Java.Lang bindings (Mono.Android), written from the app's calls.
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        readonly string _text;

        public Object()
        {
        }

        Object(string text) => _text = text;

        public static implicit operator Object(string text) => new Object(text);

        public override string ToString() => _text ?? base.ToString();

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Unlike Xamarin's, this releases no Java peer, since there is none.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}
