using System;


using Windows.System;
using Windows.System.Display;
using Windows.UI.Xaml.Controls;
using Windows.Networking.Connectivity;

using Windows.UI.ViewManagement;
using Windows.Storage;

namespace ElreTro
{
    /// <summary>
    /// Windows Runtime side of the application: it tracks the current page and its wait-screen
    /// callbacks and hands out the Windows Runtime field factory.
    /// </summary>
    public class WinRTElreTroApplication : ElreTroApplication
    {
        // indicator that detection status has been specifically
        // disabled by us.  We need this so that we do not reset the timer
        // every time we re-enable idle status.  Only one action should reset it
        // and that is when we re-enable it from the point where we disabled it
        private static bool bIdleDetectionWasDisabled;

        Page m_CurrentPage;
        Action<string> m_ShowWaitScreen;
        Action m_HideWaitScreen;

        public WinRTElreTroApplication(Context context)
            : base(context)
        {

            // NOTE: We need this here to setup the commands
            ElreTroFormCommands.initialize(null);

            // isTablet always returns false here, so the flag is always false.
            m_isTablet = isTablet(context);

        } // end winRT base ..


        public void SetCurrentPage(Page Page)
        {
            m_CurrentPage = Page;
            m_ShowWaitScreen = null;
            m_HideWaitScreen = null;
        }

        /// <summary>
        /// The callbacks are stored with the page; the other overload clears them so a new page
        /// never keeps an old page's callbacks.
        /// </summary>
        public void SetCurrentPage(Page Page, Action<string> ShowWaitScreen, Action HideWaitScreen)
        {
            m_CurrentPage = Page;
            m_ShowWaitScreen = ShowWaitScreen;
            m_HideWaitScreen = HideWaitScreen;
        }

        public Page GetCurrentPage()
        {
            return m_CurrentPage;
        }

        public void ShowWaitScreen(String Message)
        {
        }

        public void HideWaitScreen()
        {
        }

        public override void EnableIdleProcessing(bool bEnable)
        {
            // NOTE: This method does not work with WinRT -- developers can disable
            // idle processing in Win but this is simply not implemented

            
            if (bIdleDetectionWasDisabled)
            {
                return;
            }
            // Only a call that passes true sets the flag; from then on later calls are ignored.
            bIdleDetectionWasDisabled = bEnable;
            
        }

        public override String GetDeviceName()
        {
            string sDeviceName = string.Empty;

            // Always reports "unknown".
            return "unknown";
        }

        public override void DisplayServerMessage(String Message)
        {

        }

        public override String GetDeviceManufacturer()
        {
            // Always reports "unknown".
            String manufacturer = "unknown";
            
            return manufacturer;
        }

        public override ElreTroClientFactory getClientFactory()
        {
            // Each call returns a new factory.
            return new WinRTElreTroClientFactory();
        }

        public static bool isTablet(Context context)
        {
            return false;
          
        } // end isTablet
    } // end winRTElreTroApplication
}
