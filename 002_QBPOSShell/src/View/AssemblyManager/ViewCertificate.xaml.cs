/*
 * A dialog that reads the signer certificate from a file and reports it as missing, invalid,
 * expired or good. The window is its own DataContext, so assigning FileName does the work: it
 * reads the certificate, fills Issuer, Subject, StartDate, EndDate and CertificateInfo, and sets
 * State. The State setter also rewrites the window title, and HeaderText and
 * CertificateStateToVisibilityConverter derive their text and visibility from State. The dialog
 * returns true only through Button_Click.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace QBPOSShell.View.AssemblyManager
{
    public partial class ViewCertificate : Window
    {
        /// <summary>
        /// Backing field for FileName; the setter stores the path before trying to read a
        /// certificate from it.
        /// </summary>
        private string _fileName;
        private CertificateState _state;

        public ViewCertificate()
        {
            InitializeComponent();
            // The window binds to itself, so XAML bindings resolve against the properties declared
            // below.
            DataContext = this;

            // These defaults describe the no-certificate case and remain if FileName is never set
            // or its file yields no certificate. Assigning State here also sets the title through
            // its setter.
            State = CertificateState.CsNoCert;
            AddonName = "Unknown";
            CertificateInfo = "No certificate.";
        }

        public String Issuer { get; set; }

        public String Subject { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public String CertificateInfo { get; set; }

        public String AddonName { get; set; }

        public string FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                _fileName = value;
                X509Certificate2 certificate;
                // Any exception from reading the file or its signature returns at once, leaving
                // State and CertificateInfo as they were (by default CsNoCert and "No
                // certificate.").
                try
                {
                    certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(_fileName));
                }
                catch (Exception)
                {
                    return;
                }

                // X509Certificate2.Verify runs chain validation, and the file signature is checked
                // separately; failing either check marks the certificate invalid. The name and
                // date fields below are still filled so the dialog can show who signed it.
                if (!certificate.Verify() || !CertificateFile.IsFileSignatureValid(_fileName))
                {
                    State = CertificateState.CsInvalidCert;
                    CertificateInfo = "The certificate is invalid.";
                }

                Issuer = certificate.GetNameInfo(X509NameType.SimpleName, true);
                Subject = certificate.GetNameInfo(X509NameType.SimpleName, false);
                StartDate = certificate.NotBefore;
                EndDate = certificate.NotAfter;
                
                // Returning here keeps the invalid state from being overwritten by the date check,
                // and keeps the "The certificate is invalid." text.
                if (State == CertificateState.CsInvalidCert)
                    return;

                // The validity window is compared with the current local time. For example, if
                // NotAfter is yesterday, EndDate < Now and the state becomes CsExpiredCert.
                if (StartDate > DateTime.Now || EndDate < DateTime.Now)
                {
                    State = CertificateState.CsExpiredCert;
                }
                else
                {
                    State = CertificateState.CsGoodCert;
                }
 
                // Reached for both the expired and the good states, so both show the developer and
                // issuer names.
                CertificateInfo = "Developer: " + Subject + "\nIssuer: " + Issuer;
            }
        }

        /// <summary>
        /// Setting State always rewrites Title. The switch reads the field just assigned, and its
        /// default branch covers CsNoCert as well as any other value.
        /// </summary>
        public CertificateState State 
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
                switch (State)
                {
                    case CertificateState.CsExpiredCert:
                        Title = "QuickBooks Desktop Point of Sale - Addon with Expired Certificate";
                        break;
                    case CertificateState.CsGoodCert:
                        Title = "QuickBooks Desktop Point of Sale - Addon Certificate";
                        break;
                    case CertificateState.CsInvalidCert:
                        Title = "QuickBooks Desktop Point of Sale - Addon with Invalid Certificate";
                        break;
                    default:
                        Title = "QuickBooks Desktop Point of Sale - Addon with No Certificate";
                        break;
                }
            }
        }

        /// <summary>
        /// Computed from State on every read, with the same four-way mapping the title uses.
        /// </summary>
        public string HeaderText
        {
            get
            {
                switch (State)
                {
                    case CertificateState.CsExpiredCert:
                        return "You are trying to activate an addon with expired certificate";
                    case CertificateState.CsGoodCert:
                        return "You are trying to activate an addon";
                    case CertificateState.CsInvalidCert:
                        return "You are trying to activate an addon with invalid certificate";
                    default:
                        return "You are trying to activate an addon without a certificate";

                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true to the caller.
            DialogResult = true;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }
    }

    /// <summary>
    /// Turns a CertificateState into Visibility, so each element can show itself for exactly one
    /// state chosen by the converter parameter.
    /// </summary>
    public class CertificateStateToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Hidden rather than Collapsed, so elements that do not match still keep their layout
        /// space.
        /// </summary>
        public Visibility DefaultValue
        {
            get
            {
                return Visibility.Hidden;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a CertificateState, such as null, map to Hidden.
            if (value is CertificateState == false)
                return DefaultValue;
            Visibility result = DefaultValue;
            // The parameter is compared case-insensitively. For example, "Expired" together with
            // CsExpiredCert gives Visible. Any unrecognised string, including an empty one,
            // selects the no-certificate case, and a non-string parameter gives Hidden.
            if (parameter is string)
            {
                switch ((parameter as string).ToLower())
                {
                    case "good":
                        if ((CertificateState)value == CertificateState.CsGoodCert)
                            result = Visibility.Visible;
                        break;
                    case "invalid":
                        if ((CertificateState)value == CertificateState.CsInvalidCert)
                            result = Visibility.Visible;
                        break;
                    case "expired":
                        if ((CertificateState)value == CertificateState.CsExpiredCert)
                            result = Visibility.Visible;
                        break;
                    default:
                        if ((CertificateState)value == CertificateState.CsNoCert)
                            result = Visibility.Visible;
                        break;
                }
            }
            else
            {
                return DefaultValue;
            }
            return result;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
