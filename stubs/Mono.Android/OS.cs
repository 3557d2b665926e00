// Stand-in for Mono.Android's Android.OS and Android.Net (not served here), a plain stand-in:
// the saved-state bundle, the binder token, and the Uri that intents carry.
namespace Android.OS
{
    /// <summary>Saved state; nothing is saved here, so the device always hands null.</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string mText;

        private Uri(string text)
        {
            mText = text;
        }

        /// <summary>The part before the first ':', lower-cased, or null when there is none.</summary>
        public string Scheme => mText.IndexOf(':') > 0 ? mText.Substring(0, mText.IndexOf(':')).ToLowerInvariant() : null;

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new System.ArgumentNullException(nameof(uriString)));

        public override string ToString() => mText;
    }
}
