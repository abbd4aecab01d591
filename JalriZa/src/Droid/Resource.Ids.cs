namespace JalriZa.Droid {
    /// <summary>
    /// Ids of the resources in Resources/ that the Droid code names and that the generated
    /// Resource.Designer.cs does not list.
    /// </summary>
    public partial class Resource {

        public partial class Drawable {

            public const int app_notif_icon = 2131165536;

            public const int ic_launcher = 2131165537;
        }

        public partial class Style {

            public const int MainTheme = 2131755214;
        }
    }
}
