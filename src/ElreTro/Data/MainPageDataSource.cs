/*
 * Builds one shared instance holding three display groups, each seeded with one spacing item, and
 * looks groups and items up by numeric id under a single static lock. Groups and items both derive
 * from a bindable base whose setters go through the inherited SetProperty and whose image
 * properties turn package-relative paths into bitmaps on first read. Each group mirrors its Items
 * collection into TopItems, capped at 99999 entries, by handling Items' CollectionChanged events,
 * so callers change Items and read TopItems. Every id comes from one counter in the constructor,
 * so groups and items share one id space.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;

using Windows.Storage;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace ElreTro.Data
{
    /// <summary>
    ///   Used for accessing a static list of resource groups
    /// </summary>
    public sealed class MainPageDataSource
    {
        /// <summary>
        /// Kept as fields so the constructor can seed an item into each group after the groups are
        /// created; nothing else in this class reads them.
        /// </summary>
        SimpleDataGroup m_NewsGroup;
        SimpleDataGroup m_FormsGroup;
        SimpleDataGroup m_ResourcesGroup;

        private static object LockObject = new object();

        /// <summary>
        /// Public so code outside this class can take the same monitor that guards the lookups
        /// below.
        /// </summary>
        public static object GetLockObject() { return LockObject; }
        /// <summary>
        /// Static field initializers run in textual order, so LockObject already exists when this
        /// constructor locks on it; if the two lines were swapped, the lock would get null and
        /// throw. The constructor also reads Application.Current.Resources, so the type must first
        /// be touched after the application and its resources exist.
        /// </summary>
        private static MainPageDataSource _MainPageDataSource = new MainPageDataSource();

        // Observable collection is a collection that contains the data groups
        // because they contain the items
        private ObservableCollection<SimpleDataGroup> _allGroups = new ObservableCollection<SimpleDataGroup>();
        public ObservableCollection<SimpleDataGroup> AllGroups
        {
            get
            {
                // C# locks are reentrant, so the static lookups can call this getter while already
                // holding the same lock. The lock covers only fetching the reference; the live
                // collection is returned, and callers enumerate it outside the lock.
                lock (GetLockObject())
                {
                    return this._allGroups;
                }
            }
        }

        public static IEnumerable<SimpleDataGroup> GetGroups()
        {
            lock (GetLockObject())
            {
                // Returns the same ObservableCollection, typed as IEnumerable, not a copy.
                return _MainPageDataSource.AllGroups;
            }
        }

        public static SimpleDataGroup GetGroup(long uniqueId)
        {
            lock (GetLockObject())
            {
                // Simple linear search is acceptable for small data sets
                var matches = _MainPageDataSource.AllGroups.Where((group) => group.UniqueId.Equals(uniqueId));
                // Count() walks the whole sequence and First() walks it again. Zero matches and
                // duplicate ids both give null, so an id used twice becomes unreachable here.
                if (matches.Count() == 1) return matches.First();
                return null;
            }
        }

        public static SimpleDataItem GetItem(long uniqueId)
        {
            lock (GetLockObject())
            {
                // Simple linear search is acceptable for small data sets
                var matches = _MainPageDataSource.AllGroups.SelectMany(group => group.Items).Where((item) => item.UniqueId.Equals(uniqueId));
                // SelectMany flattens the Items of every group, so only items are searched;
                // passing a group's id returns null.
                if (matches.Count() == 1) return matches.First();
                return null;
            }
        }

        private MainPageDataSource()
        {
            // Format repeats its one argument seven times, each copy separated by a blank line,
            // after a single prefix; the result becomes each spacing item's Content.
            String IPSUM = String.Format("Item Content: {0}\n\n{0}\n\n{0}\n\n{0}\n\n{0}\n\n{0}\n\n{0}", "Curabitur class aliquam vestibulum nam curae maecenas sed integer cras phasellus suspendisse quisque donec dis praesent accumsan bibendum pellentesque condimentum adipiscing etiam consequat vivamus dictumst aliquam duis convallis scelerisque est parturient ullamcorper aliquet fusce suspendisse nunc hac eleifend amet blandit facilisi condimentum commodo scelerisque faucibus aenean ullamcorper ante mauris dignissim consectetuer nullam lorem vestibulum habitant conubia elementum pellentesque morbi facilisis arcu sollicitudin diam cubilia aptent vestibulum auctor eget dapibus pellentesque inceptos leo egestas interdum nulla consectetuer suspendisse adipiscing pellentesque proin lobortis sollicitudin augue elit mus congue fermentum parturient fringilla euismod feugiat");

            // Post-increment hands out ids in creation order: Forms 1000000000, News 1000000001,
            // Resources 1000000002, then the three spacing items 1000000003 to 1000000005.
            long initialID = 1000000000;

            lock (GetLockObject())
            {
                // The cast requires the IconColor1 application resource to be a SolidColorBrush.
                // The null description is stored as is.
                m_FormsGroup = new SimpleDataGroup(initialID++,
                                                "Call Reports",
                                                "Group Subtitle: 2",
                                                "ms-appx:///Assets/LightGray.png",
                                                (SolidColorBrush)Application.Current.Resources["IconColor1"],
                                                null,
                                                ActionType.None);

                m_NewsGroup = new SimpleDataGroup(initialID++,
                                                "Breaking News",
                                                "Group Subtitle: 1",
                                                "ms-appx:///Assets/DarkGray.png",
                                                new SolidColorBrush(Color.FromArgb(255, 102, 157, 121)),
                                                null,
                                                ActionType.None);


                m_ResourcesGroup = new SimpleDataGroup(initialID++,
                                                    "Resources",
                                                    "Group Subtitle: 3",
                                                    "ms-appx:///Assets/MediumGray.png",
                                                    new SolidColorBrush(Color.FromArgb(255, 85, 58, 101)),
                                                    null,
                                                    ActionType.None);

                // Insertion order here, Forms then Resources then News, sets the display order,
                // which differs from the id order above.
                AllGroups.Add(m_FormsGroup);
                AllGroups.Add(m_ResourcesGroup);
                AllGroups.Add(m_NewsGroup);

                // invisble spacing
                m_FormsGroup.Items.Add(new InvisibleSpacingItem(initialID++, null, "", "", (SolidColorBrush)Application.Current.Resources["IconColor1"], "", IPSUM, m_FormsGroup, ActionType.Store));
                // Each spacing item records the group it is placed in.
                m_ResourcesGroup.Items.Add(new InvisibleSpacingItem(initialID++, null, "", "", (SolidColorBrush)Application.Current.Resources["IconColor1"], "", IPSUM, m_ResourcesGroup, ActionType.Store));
                // Each Add raises CollectionChanged, so the spacing item also lands at index 0 of
                // the group's TopItems. The empty image path is not null, so reading Image builds
                // a bitmap for the package root itself. A null title makes ToString return null.
                m_NewsGroup.Items.Add(new InvisibleSpacingItem(initialID++, null, "", "", (SolidColorBrush)Application.Current.Resources["IconColor1"], "", IPSUM, m_NewsGroup, ActionType.Store));
            }
        }
    }

    /// <summary>
    /// Base for groups and items. Constructor assignments write the fields directly, while later
    /// changes go through the inherited SetProperty.
    /// </summary>
    [Windows.Foundation.Metadata.WebHostHidden]
    public abstract class BaseDataItem : ElreTro.Common.BindableBase
    {
        private static Uri _baseUri = new Uri("ms-appx:///");

        /// <summary>
        /// background.Color is read here, so a null brush throws a NullReferenceException. Brush
        /// and color start out in agreement, and both setters below keep them that way.
        /// </summary>
        public BaseDataItem(Int64 uniqueId, string title, string subtitle, string imagePath, string description, SolidColorBrush background, ActionType type, String bigimagepath)
        {
            this._uniqueId = uniqueId;
            this._title = title;
            this._subtitle = subtitle;
            this._description = description;
            this._imagePath = imagePath;
            this._bigimagepath = bigimagepath;
            this._background = background;
            this._backgroundcolor = background.Color;
            this._type = type;
        }

        private long _uniqueId = 0;
        public long UniqueId
        {
            get { return this._uniqueId; }
            set { this.SetProperty(ref this._uniqueId, value); }
        }

        private string _title = string.Empty;
        public string Title
        {
            get { return this._title; }
            set { this.SetProperty(ref this._title, value); }
        }

        private ActionType _type;
        public ActionType Type
        {
            get { return this._type; }
            set { this.SetProperty(ref this._type, value); }
        }

        private string _subtitle = string.Empty;
        public string Subtitle
        {
            get { return this._subtitle; }
            set { this.SetProperty(ref this._subtitle, value); }
        }

        private SolidColorBrush _background = new SolidColorBrush(Color.FromArgb(255,255,0,0));
        public SolidColorBrush Background
        {
            get { return _background; }
            // Updates both the brush and its cached Color, so Background and BackgroundColor stay
            // in agreement.
            set { this.SetProperty(ref this._background, value); SetProperty(ref this._backgroundcolor, value.Color); }
        }

        private Color _backgroundcolor = new Color();
        public Color BackgroundColor
        {
            get { return _backgroundcolor; }
            // Wraps the color in a new brush rather than changing the existing one, so a brush
            // shared with other items or with application resources is left unaltered.
            set { this.SetProperty(ref this._background, new SolidColorBrush(value)); SetProperty(ref this._backgroundcolor, value); }
        }

        private string _description = string.Empty;
        public string Description
        {
            get { return this._description; }
            set { this.SetProperty(ref this._description, value); }
        }

        private ImageSource _image = null;
        private String _imagePath = null;
        public ImageSource Image
        {
            get
            {
                // A bitmap is created only on the first read that has a path, then cached; later
                // reads return the same object.
                if (this._image == null && this._imagePath != null)
                {
                    this._image = new BitmapImage(new Uri(BaseDataItem._baseUri, this._imagePath));
                }
                return this._image;
            }

            set
            {
                // Clearing the path first keeps an assigned null from being replaced by a reload
                // on the next read.
                this._imagePath = null;
                this.SetProperty(ref this._image, value);
            }
        }

        private ImageSource _bigimage = null;
        private String _bigimagepath = null;
        public ImageSource BigImage
        {
            get
            {
                // Same lazy scheme as Image. Every subclass except NewsDataItem passes "" here,
                // which is not null, so reading BigImage builds a bitmap for the package root.
                if (this._bigimage == null && this._bigimagepath != null)
                {
                    this._bigimage = new BitmapImage(new Uri(BaseDataItem._baseUri, this._bigimagepath));
                }
                return this._bigimage;
            }

            set
            {
                this._bigimagepath = null;
                this.SetProperty(ref this._bigimage, value);
            }
        }
        /// <summary>
        /// Returns Title, which can be null, as it is for the spacing items.
        /// </summary>
        public override string ToString()
        {
            return this.Title;
        }
    }

    /// <summary>
    /// Represents an item that belongs to a group. These records are displayed as tiles across the main page.
    /// </summary>
    public abstract class SimpleDataItem : BaseDataItem
    {
        /// <summary>
        /// Parameter order differs from the base constructor: background comes before description
        /// here, and the call below swaps them back.
        /// </summary>
        public SimpleDataItem(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, String content, SimpleDataGroup group, ActionType type, String bigimagepath)
            : base(uniqueId, title, subtitle, imagePath, description, background, type, bigimagepath)
        {
            this._content = content;
            // Only the back-reference is stored; the item is not added to group.Items, so callers
            // must add it separately, as the data source constructor does.
            this._group = group;
        }

        private string _content = string.Empty;
        public string Content
        {
            get { return this._content; }
            set { this.SetProperty(ref this._content, value); }
        }

        private SimpleDataGroup _group;
        public SimpleDataGroup Group
        {
            get { return this._group; }
            set { this.SetProperty(ref this._group, value); }
        }
    }

    /// <summary>
    /// Only this subclass forwards a caller-supplied bigimagepath; every other item type below
    /// passes an empty string.
    /// </summary>
    public class NewsDataItem : SimpleDataItem
    {
        public NewsDataItem(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, String content, SimpleDataGroup group, ActionType type, String bigimagepath)
            : base(uniqueId, title, subtitle, imagePath, background, description, content, group, type, bigimagepath)
        {
        }
    }

    public class LocalResourceDataItem : SimpleDataItem
    {
        public LocalResourceDataItem(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, String content, SimpleDataGroup group, ActionType type)
            : base(uniqueId, title, subtitle, imagePath, background, description, content, group, type, "")
        {
        }
    }

    public class NoLocalResourceDataItem : SimpleDataItem
    {
        public NoLocalResourceDataItem(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, String content, SimpleDataGroup group, ActionType type)
            : base(uniqueId, title, subtitle, imagePath, background, description, content, group, type, "")
        {
        }
    }

    public class ResourceDataItem : SimpleDataItem
    {
        public ResourceDataItem(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, String content, SimpleDataGroup group, ActionType type)
            : base(uniqueId, title, subtitle, imagePath, background, description, content, group, type, "")
        {
        }
    }

    public class FormDataItem : SimpleDataItem
    {
        public FormDataItem(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, String content, SimpleDataGroup group, ActionType type)
            : base(uniqueId, title, subtitle, imagePath, background, description, content, group, type, "")
        {
        }
    }
    public class InvisibleSpacingItem : SimpleDataItem
    {
        public InvisibleSpacingItem(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, String content, SimpleDataGroup group, ActionType type)
            : base(uniqueId, title, subtitle, imagePath, background, description, content, group, type, "")
        {
        }
    }

    /// <summary>
    /// A group is itself a BaseDataItem, so it carries a title, image, color and action type like
    /// an item.
    /// </summary>
    public class SimpleDataGroup : BaseDataItem
    {
        public SimpleDataGroup(Int64 uniqueId, String title, String subtitle, String imagePath, SolidColorBrush background, String description, ActionType type)
            : base(uniqueId, title, subtitle, imagePath, description, background, type, "")
        {

            // Subscribing in the constructor, before any item can be added, keeps TopItems in step
            // from the first Add. The _items initializer has already run by this point.
            Items.CollectionChanged += ItemsCollectionChanged;
        }

        private void ItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Provides a subset of the full items collection to bind to from a GroupedItemsPage
            // for two reasons: GridView will not virtualize large items collections, and it
            // improves the user experience when browsing through groups with large numbers of
            // items.
            //
            // A maximum of 99999 items are displayed

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // When an item is added, update the TopItems collection
                    // appropriately if the new item appears in the first 99999 items
                    if (e.NewStartingIndex < 99999)
                    {
                        // The added item is read back from Items at the event index, one item per
                        // event, which matches ObservableCollection raising one Add per insertion.
                        // Example: with 3 items, adding at index 3 inserts Items[3] at TopItems
                        // index 3.
                        TopItems.Insert(e.NewStartingIndex, Items[e.NewStartingIndex]);
                        if (TopItems.Count > 99999)
                        {
                            // Insertion can push the count to 100000; dropping index 99999 removes
                            // the entry pushed past the cap.
                            TopItems.RemoveAt(99999);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // If the items move within the first group of 99999 items
                    // simply update the TopItems collection. Otherwise,
                    // it should remain unchanged
                    if (e.OldStartingIndex < 99999 && e.NewStartingIndex < 99999)
                    {
                        // Both positions are inside the window, so a plain move keeps TopItems
                        // matching the front of Items.
                        TopItems.Move(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    else if (e.OldStartingIndex < 99999)
                    {
                        // The item left the window, so its slot is removed and Items[99998], now
                        // the last item inside the window, is appended.
                        TopItems.RemoveAt(e.OldStartingIndex);
                        TopItems.Add(Items[99999 - 1]);
                    }
                    else if (e.NewStartingIndex < 99999)
                    {
                        // The item entered the window, so the entry pushed past the cap is dropped
                        // after the insert.
                        TopItems.Insert(e.NewStartingIndex, Items[e.NewStartingIndex]);
                        TopItems.RemoveAt(99999);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Remove the item from the TopItems collection, and if in range
                    // add the last displayable item of the full collection
                    if (e.OldStartingIndex < 99999)
                    {
                        TopItems.RemoveAt(e.OldStartingIndex);
                        // Example: Items held 100000 and the item at index 5 is removed; TopItems
                        // falls to 99998, Items now has 99999, and Items[99998] is appended to
                        // restore the cap. With fewer items, nothing slides in.
                        if (Items.Count >= 99999)
                        {
                            TopItems.Add(Items[99999 - 1]);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // Replace the item if it is in the TopItems collection
                    if (e.OldStartingIndex < 99999)
                    {
                        // Replaced items keep their index, so the window's slot is overwritten in
                        // place.
                        TopItems[e.OldStartingIndex] = Items[e.OldStartingIndex];
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // Reset the contents of the TopItems collection
                    TopItems.Clear();
                    // Rebuilds from index 0, using TopItems.Count as the next index, and stops at
                    // the smaller of Items.Count and 99999; after Items.Clear() the loop does not
                    // run.
                    while (TopItems.Count < Items.Count && TopItems.Count < 99999)
                    {
                        TopItems.Add(Items[TopItems.Count]);
                    }
                    break;
            }
        }

        private ObservableCollection<SimpleDataItem> _items = new ObservableCollection<SimpleDataItem>();
        /// <summary>
        /// Items is the collection to change. TopItems is only derived from it, and writing to
        /// TopItems directly would put the index mirroring out of step.
        /// </summary>
        public ObservableCollection<SimpleDataItem> Items
        {
            get { return this._items; }
        }

        private ObservableCollection<SimpleDataItem> _topItem = new ObservableCollection<SimpleDataItem>();
        public ObservableCollection<SimpleDataItem> TopItems
        {
            get { return this._topItem; }
        }
    }
}
