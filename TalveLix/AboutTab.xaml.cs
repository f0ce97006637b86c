/*
 * Shows plug-in and license details taken from the AddPath singleton and lets the user swap the
 * license file. The constructor stores the parent panel and builds the controls, then
 * LoadPlugInData fills every text field and the logo. The change-license handler refreshes only
 * the license-dependent fields, rechecks external-axis use, and then calls back into the parent
 * panel. Double-click handlers open Explorer at the license or plug-in location, the mail client,
 * or the website.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AddPathLicenseSpace;
using Path = System.IO.Path;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for AboutTab.xaml
    /// </summary>
    public partial class AboutTab
    {
        public AboutTab(AddPathPanel parent)
        {
            // Assigned before InitializeComponent so the field is set before any later event
            // handler can read it.
            parentPanel = parent;
            InitializeComponent();
            LoadPlugInData();
        }

        private void LoadPlugInData()
        {
            PlugInName.Text = AddPath.Instance.PlugInName;
            PlugInVersion.Text = AddPath.Instance.PlugInVersion;
            CompanyName.Text = AddPath.Instance.Company;
            CompanyWebsite.Text = AddPath.Instance.Website;
            CompanyAddress.Text = AddPath.Instance.Address;
            CompanyCountry.Text = AddPath.Instance.Country;
            CompanyEmail.Text = AddPath.Instance.Email;
            CompanyPhone.Text = AddPath.Instance.Phone;
            OwnerName.Text = AddPath.Instance.Owner;
            LicenseType.Text = AddPath.Instance.Edition;
            // "N/A" marks a license without expiry. Otherwise the days are counted from today. An
            // expiry ten days ahead shows the date followed by ", 10 Days left", and a past expiry
            // gives a negative count.
            if (AddPath.Instance.ExpiryDate != "N/A")
            {
                var timeLeft = AddPath.Instance.License.ExpiryTime - DateTime.Today;
                string daysLeft = $"{timeLeft.Days} Days left";
                ExpiryTime.Text = AddPath.Instance.ExpiryDate + ", " + daysLeft;
            }
            else
            {
                ExpiryTime.Text = AddPath.Instance.ExpiryDate ?? "";
            }

            LicenseLocation.Text = AddPath.Instance.LicensePath;
            PluginLocation.Text = Path.GetDirectoryName(TalveLixPlugIn.Instance.Assembly.Location);
            // Yields null if the embedded logo resource is absent, in which case the image is
            // simply left empty.
            Stream logoStream =
                TalveLixPlugIn.Instance.Assembly.GetManifestResourceStream(
                    "TalveLix.EmbeddedResources.logo.png");
            if (logoStream != null)
            {
                var logo = new System.Drawing.Bitmap(logoStream);
                // Converts the GDI+ bitmap to a WPF BitmapSource through an HBITMAP so the Image
                // control can display it.
                CompanyLogo.Source = Imaging.CreateBitmapSourceFromHBitmap(logo.GetHbitmap(), IntPtr.Zero,
                    Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                logo.Dispose();
            }
        }

        private readonly AddPathPanel parentPanel;

        private void ChangeLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            // Short-circuit order means verification runs only after a file was actually selected,
            // and nothing on screen changes unless both succeed.
            if (AddPath.SelectLicenseFile(out AddPathLicense license) && AddPath.VerifyLicense(ref license))
            {
                OwnerName.Text = AddPath.Instance.Owner;
                LicenseType.Text = AddPath.Instance.Edition;
                if (AddPath.Instance.ExpiryDate != "N/A")
                {
                    var timeLeft = AddPath.Instance.License.ExpiryTime - DateTime.Today;
                    string daysLeft = $"{timeLeft.Days} Days left";
                    ExpiryTime.Text = AddPath.Instance.ExpiryDate + ", " + daysLeft;
                }
                else
                {
                    ExpiryTime.Text = AddPath.Instance.ExpiryDate ?? "";
                }

                LicenseLocation.Text = AddPath.Instance.LicensePath;
                // Runs after the fields are refreshed so that the axis check and the parent's
                // license-specific actions see the new license.
                AddPath.CheckIfCanUseExternalAxis();
                parentPanel.DoLicenseSpecificActions();
            }
        }

        /// <summary>
        /// Shared by both location boxes. e.Source tells which box was double-clicked, and any
        /// other source leaves the path empty.
        /// </summary>
        private void PluginLocation_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(!(e.Source is TextBox textBox)) return;
            string path = "";
            if (textBox == LicenseLocation)
            {
                path = AddPath.Instance.LicensePath;
            }
            else if (textBox == PluginLocation)
            {
                path = TalveLixPlugIn.Instance.Assembly.Location;
            }
            string directory = Path.GetDirectoryName(path);
            string args = "/select, " + "\"" + path + "\"";
            // An existing file opens Explorer with that file highlighted. If the file is missing,
            // the containing directory is opened instead.
            if (File.Exists(path))
            {
                System.Diagnostics.Process.Start("explorer.exe", args);
            }
            else
            {
                System.Diagnostics.Process.Start(directory);
            }
        }

        private void CompanyEmail_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The mailto: URI is handed to the system's default mail handler.
            System.Diagnostics.Process.Start("mailto:" + AddPath.Instance.Email);
        }

        private void CompanyWebsite_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(AddPath.Instance.Website);
        }
    }
}
