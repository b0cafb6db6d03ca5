/* Stand-in for Mono.Android's Android.Resource (the host, not rebuilt): the platform resource ids
 * the project names (the home/up item, the content frame, the status bar background, dialog icons). */
namespace Android
{
    public sealed class Resource
    {
        private Resource()
        {
        }

        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
            public const int StatusBarBackground = 16908335;
            public const int NavigationBarBackground = 16908336;
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
            public const int List = 16908298;

            private Id()
            {
            }
        }

        public sealed class Drawable
        {
            public const int IcDialogAlert = 17301543;
            public const int IcDialogInfo = 17301659;
            public const int IcMenuCamera = 17301559;
            public const int IcMenuGallery = 17301567;

            private Drawable()
            {
            }
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;

            private Layout()
            {
            }
        }
    }
}
