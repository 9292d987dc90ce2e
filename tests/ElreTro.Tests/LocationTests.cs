using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ElreTro;
using Windows.Devices.Geolocation;
using Xunit;

namespace ElreTro.Tests
{
    [Collection("server")]
    public class LocationTests
    {
        private readonly ServerFixture m_Fixture;

        public LocationTests(ServerFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// Starts the location service as the app does and lets the device stand-in report a
        /// position (Geolocator.SetPosition exists only in the stand-in) until a fix is taken.
        /// </summary>
        private static void ReportPosition(double latitude, double longitude)
        {
            AppSettings.SetValue(AppSettings.GPS_AUTHORIZED_BY_USER_KEY, "true");
            AppSettings.SetValue(AppSettings.SUBMIT_GPS_BREAD_CRUMBS_KEY, "true");
            AppSettings.SetValue(AppSettings.GPS_BREAD_CRUMB_CAPTURE_INTERVAL_KEY, "1");
            ServerFixture.Outside(LocalLocationService.Instance.begin);
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // SetPosition is called through reflection, and anew on every poll until the
                // service reports the fix.
                typeof(Geolocator).GetMethod("SetPosition").Invoke(null, new object[] { latitude, longitude });
                GpsFixData fix = LocalLocationService.getLastFix();
                return fix != null && fix.Latitude == latitude;
            }, 10000));
        }

        [Fact]
        public void BreadCrumbsReachTheServer()
        {
            // A device whose locale writes decimal commas, with a setting that holds an ampersand.
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // DefaultThreadCurrentCulture is set rather than CurrentCulture, so it also reaches
            // threads whose culture was not set explicitly, such as the location service's
            // workers, and not just the test thread.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            AppSettings.SetValue(AppSettings.WELCOME_TEXT_KEY, "Fish & Chips");
            try
            {
                ReportPosition(48.8566, 2.3522);
                string crumbs = null;
                // Uploads from earlier tests may already be in the folder, so only a file
                // containing this test's latitude counts.
                Assert.True(SpinWait.SpinUntil(() => (crumbs = Directory.GetFiles(m_Fixture.Server.ReceivedFolder, "*_gps.xml")
                    .Select(File.ReadAllText).FirstOrDefault(b => b.Contains("latitude=\"48.8566\""))) != null, 30000));
                Assert.Contains("longitude=\"2.3522\"", crumbs);
                Assert.Contains("deviceId=\"5551234567\"", crumbs);
                // Parsing the upload as XML fails unless the ampersand was escaped. Reading the
                // attribute back must then give the setting's text unchanged.
                Assert.Contains("Fish & Chips", XDocument.Parse(crumbs).Descendants().Select(e => (string)e.Attribute("value")));
                // Once the upload is accepted, the bread crumbs must be cleared from GpsStore.
                Assert.True(SpinWait.SpinUntil(() => new GpsStore().Count() == 0, 30000));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void ARecentFixGoesWithASubmission()
        {
            ReportPosition(51.5072, -0.1276);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Here only the test thread's culture needs changing, because
            // getAdditionalSubmissionData runs on it. It is restored right after the call, before
            // the assertions.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string attributes = App.application.getAdditionalSubmissionData(null);
            CultureInfo.CurrentCulture = culture;
            // The coordinates must use a dot as the decimal separator, with the minus sign of the
            // western longitude kept.
            Assert.Contains("latitude=\"51.5072\"", attributes);
            Assert.Contains("longitude=\"-0.1276\"", attributes);
        }
    }
}
