// Stand-in for Mono.Android: Android.Net.Uri (a parsed URI string) and Android.Net.Http.SslError.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    public sealed class SslError : Java.Lang.Object { }
}
