// The ids of the resources the code uses, as aapt generates them for Resources/.
namespace SelneVel.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Style
        {
            public const int MyTheme = 0x7f040000;
            public const int splashscreen = 0x7f040001;
        }
    }
}
