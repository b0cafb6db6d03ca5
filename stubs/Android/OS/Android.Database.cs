/* Stand-in for Mono.Android's Android.Database (the host, not rebuilt): DataSetObserver, through
 * which list views hear their adapters change. */
namespace Android.Database
{
    public class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }

        public virtual void OnInvalidated()
        {
        }
    }
}
