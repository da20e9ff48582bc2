#pragma warning disable 1591

namespace DormeLia.BLL_Android {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.3.31")]
    public partial class Resource {
        
        public partial class Drawable {
            
            // aapt resource value: 0x7f080000
            public const int ic_notification = 2131230720;
            
            private Drawable() {
            }
        }
        
        public partial class Style {
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
