namespace Intuit.LORVIVIO.QBPOSInterop.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Intuit.LORVIVIO.QBPOSInterop.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string PROD_EMVCLESS
        {
            get
            {
                return ResourceManager.GetString("PROD_EMVCLESS", resourceCulture);
            }
        }

        public static string PROD_EMVCONTACT
        {
            get
            {
                return ResourceManager.GetString("PROD_EMVCONTACT", resourceCulture);
            }
        }

        public static string PROD_EMVDEBIT
        {
            get
            {
                return ResourceManager.GetString("PROD_EMVDEBIT", resourceCulture);
            }
        }

        public static string QA_EMVCLESS
        {
            get
            {
                return ResourceManager.GetString("QA_EMVCLESS", resourceCulture);
            }
        }

        public static string QA_EMVCONTACT
        {
            get
            {
                return ResourceManager.GetString("QA_EMVCONTACT", resourceCulture);
            }
        }

        public static string QA_EMVDEBIT
        {
            get
            {
                return ResourceManager.GetString("QA_EMVDEBIT", resourceCulture);
            }
        }
    }
}
