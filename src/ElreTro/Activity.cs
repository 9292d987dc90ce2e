/*
 * Tracks page-level tasks on one shared static stack, so that a page can start another page, later
 * finish the task, and have a saved callback run. Start pushes the activity and navigates the
 * current frame to a page type. DelayedStart and DoNavigation split those two steps so they can
 * happen at different times. Finish pops the activity only when the page that created it is
 * current again, then looks up the saved method name by reflection on the object it is given. Stop
 * and ClosePage unwind the frame's back stack using a per-activity page count, and the derived
 * classes add fields that carry results back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Windows.UI.Xaml.Controls;
using Windows.Media.Capture;


namespace ElreTro
{
    public class Activity
    {
        /// <summary>
        /// Shared by all activities; the last element is the current activity, so the order of Add
        /// calls defines the stack.
        /// </summary>
        private static List<Activity> m_ActivityList = new List<Activity>();
        public delegate void CallWhenFinishedFunctionType(Activity ActivityObject);
        /// <summary>
        /// Only a method name is kept, not a delegate, so the callback target is found again on
        /// whatever object Finish receives.
        /// </summary>
        private string CallWhenFinishedFunction;
        /// <summary>
        /// Stop uses this count to decide how many GoBack calls to make.
        /// </summary>
        private int ActivityPageCount;
        public bool bActivitySuccess = true;
        /// <summary>
        /// False between DelayedStart and DoNavigation, and true once navigation has happened, so
        /// the navigation runs at most once.
        /// </summary>
        private bool bNavigationDone;
        private Type ActivityPageType;
        /// <summary>
        /// Set from the page current at construction; Finish refuses to complete unless this same
        /// page is current again.
        /// </summary>
        private Page SourcePage;
        protected Activity()
        {
            CallWhenFinishedFunction = null;
            SourcePage = App.GetCurrentPage();
        }

        /// <summary>
        /// A null callback leaves any previously saved name unchanged.
        /// </summary>
        private void SaveCallbackFunction(CallWhenFinishedFunctionType CallbackFunction)
        {
            if (CallbackFunction != null)
            {
                CallWhenFinishedFunction = CallbackFunction.GetMethodInfo().Name;
            }
        }

        /// <summary>
        /// Creates a plain Activity, pushes it and navigates at once; the callback runs only when
        /// Finish is called later.
        /// </summary>
        public static Activity StartGenericActivity(object CurrentContext,Type ActivityPageType,CallWhenFinishedFunctionType CallWhenFinished)
        {
            Activity Destination = new Activity();
            Destination.Start(CurrentContext,ActivityPageType,CallWhenFinished);
            return Destination;
        }

        public static Activity StartGenericActivity(object CurrentContext,Type ActivityPageType)
        {
            Activity Destination = new Activity();
            Destination.Start(CurrentContext,ActivityPageType,null);
            return Destination;
        }

        /// <summary>
        /// Pushes the activity with navigation already marked done and no callback, so DoNavigation
        /// does nothing and Finish calls nothing back; the capture object is not read.
        /// </summary>
        public void Start(object CurrentContext,CameraCaptureUI CameraTask)
        {
            ActivityPageCount = ActivityPageCount + 1;
            ActivityPageType = null;
            bNavigationDone = true;
            m_ActivityList.Add(this);
            CallWhenFinishedFunction = null;
        }

        /// <summary>
        /// Behaves the same as the camera overload.
        /// </summary>
        public void Start(object CurrentContext,PhotoChooserTask ChooserTask)
        {
            ActivityPageCount = ActivityPageCount + 1;
            ActivityPageType = null;
            bNavigationDone = true;
            m_ActivityList.Add(this);
            CallWhenFinishedFunction = null;
        }

        /// <summary>
        /// Pushes the activity and saves the callback without navigating; DoNavigation must be
        /// called afterwards to show the page.
        /// </summary>
        public void DelayedStart(object CurrentContext,Type ActivityPageType,CallWhenFinishedFunctionType CallWhenFinished)
        {
            bNavigationDone = false;
            this.ActivityPageType = ActivityPageType;
            ActivityPageCount = ActivityPageCount + 1;
            m_ActivityList.Add(this);
            SaveCallbackFunction(CallWhenFinished);
        }

        public void DoNavigation()
        {
            Page CurrentPage = App.GetCurrentPage();
            // Returning here makes repeated calls do nothing once navigation has happened.
            if (bNavigationDone)
                return;
            bNavigationDone = true;
            // Uses the frame of the page that is current now, which may differ from SourcePage.
            CurrentPage.Frame.Navigate(ActivityPageType);
        }

        public void Start(object CurrentContext, Type ActivityPageType,CallWhenFinishedFunctionType CallWhenFinished)
        {
            DelayedStart(CurrentContext, ActivityPageType, CallWhenFinished);
            DoNavigation();
        }

        /// <summary>
        /// Backs out of the pages counted for this activity but does not remove the activity from
        /// the shared stack.
        /// </summary>
        public void Stop()
        {
            Page CurrentPage = App.GetCurrentPage();
            if(CurrentPage == null)
            {
                return;
            }

            // A count of 3 gives two GoBack calls in the loop plus the one after it, and leaves
            // the count at 0.
            while (ActivityPageCount-- > 1)
            {
              CurrentPage.Frame.GoBack();
            }

            CurrentPage.Frame.GoBack();
        }

        /// <summary>
        /// Backs out one page and lowers the count by one, keeping Stop's later GoBack total in
        /// step.
        /// </summary>
        public void ClosePage()
        {
            Page CurrentPage = App.GetCurrentPage();
            if(CurrentPage == null)
            {
                return;
            }

            ActivityPageCount = ActivityPageCount - 1;
            CurrentPage.Frame.GoBack();
        }

        /// <summary>
        /// Finishes whatever activity is on top of the stack and passes the page as the callback
        /// context; returns false on an empty stack.
        /// </summary>
        public static Boolean FinishCurrentActivity(Page CurrentPage)
        {
            Activity CurrentActivity = GetCurrentActivity();
            if ( CurrentActivity == null)
            {
                return false;
            }

            return CurrentActivity.Finish(CurrentPage);
        }

        /// <summary>
        /// Returns false and removes nothing when the stack is empty, no page is current, or the
        /// current page is not SourcePage; otherwise returns bActivitySuccess, which is true unless
        /// a caller changed it.
        /// </summary>
        public Boolean Finish(object CurrentContext)
        {
            int Index = m_ActivityList.Count - 1;
            if (Index < 0)
            {
                return false;
            }

            Page CurrentPage = App.GetCurrentPage();
            if (CurrentPage == null)
            {
                return false;
            }

            if (SourcePage != CurrentPage)
            {
                return false;
            }

            // Removal comes before the callback, so GetCurrentActivity inside the callback already
            // returns the activity below this one.
            RemoveFromStack();

            CallCallbackInContext(CurrentContext, CallWhenFinishedFunction);
            return bActivitySuccess;
        }

        public static Activity GetCurrentActivity()
        {
            int Index = m_ActivityList.Count - 1;
            if (Index < 0)
            {
                return null;
            }

            Activity CurrentActivity = m_ActivityList[Index];
            return CurrentActivity;
        }

        private void RemoveFromStack()
        {
            int Index = m_ActivityList.Count - 1;
            if (Index < 0)
            {
                return;
            }

            Activity Destination = m_ActivityList[Index];
            // Removes only when this activity is on top, so an activity lower in the stack stays
            // in place.
            if (Destination.Equals(this))
            {
                m_ActivityList.RemoveAt(Index);

            }
        }

        private void CallCallbackInContext(object CurrentContext,String CallWhenFinished)
        {
            if (CallWhenFinished == null)
            {
                return;
            }

            Type CurrentType = CurrentContext.GetType();
            // GetDeclaredMethod searches only methods declared on the context's exact runtime
            // type, not inherited ones.
            MethodInfo CallbackMethodInfo = CurrentType.GetTypeInfo().GetDeclaredMethod(CallWhenFinished);
            // Binds the found method as an instance method on CurrentContext, so its signature
            // must match CallWhenFinishedFunctionType.
            Delegate CallbackDelegate = CallbackMethodInfo.CreateDelegate(typeof(CallWhenFinishedFunctionType), CurrentContext);
            CallWhenFinishedFunctionType CallbackFunction = (CallWhenFinishedFunctionType) CallbackDelegate;
            CallbackFunction(this);
        }
    }

    /// <summary>
    /// Adds a key set at construction; the subclasses below pass their identifier through as this
    /// key.
    /// </summary>
    public class FieldActivity : Activity
    {
        public FieldActivity(String Key)
        {
            FieldKey = Key;
        }
	    public String FieldKey {get; set;}
    }

    public class CameraActivity : FieldActivity
    {
        public CameraActivity(String Identifier) : base(Identifier)
        {
        }
    }

    public class PhotoChooserActivity : FieldActivity
    {
 	    public PhotoChooserActivity(String Identifier) : base (Identifier)
        {
        }
    }

    public class SignatureActivity : FieldActivity
    {
       public Boolean bAccepted;
       /// <summary>
       /// Starts at -1 until a caller assigns an id.
       /// </summary>
       public long PhotoStoreId = -1;

       public SignatureActivity(String Identifier) : base(Identifier)
        {
        }   
    }

    public class PhotoReviewActivity : FieldActivity
    {
        public Boolean bDeleteImage;
        public long PhotoStoreId = -1;
        public PhotoReviewActivity(String Identifier) : base(Identifier)
        {
        }
    }

    public class BarCodeActivity : FieldActivity
    {
        public string Data;
        public BarCodeActivity(String Identifier) : base(Identifier)
        {
        }
    }

    public class FormListActivity : FieldActivity
    {
        public Boolean bMultiList;
        /// <summary>
        /// Starts at -1 until a selection index is assigned.
        /// </summary>
        public int SingleSelectionIndex = -1;
        public String ListPageTitle = "";
        public int EitherOrItem = -1;
        public Boolean FormBackButton = false;
        public Boolean FormNextButton = false;
        public Boolean FormVerifyButton = false;
        public Boolean FormExitButton = false;

        /// <summary>
        /// Each button flag has a matching Clicked flag, and all of them start false.
        /// </summary>
        public Boolean FormBackButtonClicked = false;
        public Boolean FormNextButtonClicked = false;
        public Boolean FormVerifyButtonClicked = false;
        public Boolean FormExitButtonClicked = false;

        public ElreTroField ListField;
        public List<String> Items;
        public List<String> Selections;

  	    public FormListActivity(String Identifier) : base (Identifier)
        {
        }
    }

    public class ServerQueryDisplayActivity : FieldActivity
    {
       public string Data;
       public string Heading;
 	    public ServerQueryDisplayActivity(String Identifier) : base (Identifier)
        {
        }
    }

    /// <summary>
    /// The activities from here on derive from Activity directly and have no field key.
    /// </summary>
    public class UrlActivity : Activity
    {
    	public String Url;
    }

    public class LocationConfirmActivity : Activity
    {
    }

    public class MainActivity : Activity
    {
    }

    public class NullActivity : Activity
    {
    }

    public class VerifyActivity : Activity
    {
        public Boolean bSubmit;
	    public Boolean bCloseForm;
    }

    public class IdOptionActivity : Activity
    {
        public Boolean bAllowCancel = true;
        public Boolean bChanged = false;
        public Boolean bNewID;
    }

    public class RepeatingSequenceActivity : Activity
    {
        public ElreTroField ListField;
        public String SequenceTitle = "";
    }

    public class FormActivity : Activity
    {
        public Boolean bReloadOnReturn = false;
        public long FormID = -1;
        public ElreTroForm Form;
    }
}
