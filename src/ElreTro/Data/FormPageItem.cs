/*
 * A bindable page item whose unique id and title raise change notifications through SetProperty,
 * while its size is fixed: ColumnSpan is always 1, RowSpan reports RowCount (1 unless a subclass
 * changes it), and UnitHeight is RowSpan times 72. The size setters discard their values, and
 * getDataTemplate returns null unless overridden.
 */
using System;
using Windows.UI.Xaml;
using ElreTro.Common;

namespace ElreTro.Data
{
    [Windows.Foundation.Metadata.WebHostHidden]
    public class FormPageItem : BindableBase, IResizable
    {
        private String _uniqueId = String.Empty;
        private String _title = String.Empty;
        protected int RowCount = 1;

        public FormPageItem(String uniqueId, String title)
        {
            _uniqueId = uniqueId;
            _title = title;
            RowSpan = 1;
        }

        public String UniqueId
        {
            get { return this._uniqueId; }
            set { this.SetProperty(ref this._uniqueId, value); }
        }

        public String Title
        {
            get { return this._title; }
            set { this.SetProperty(ref this._title, value); }
        }

        public int ColumnSpan { get { return 1; } set { } }
        public int RowSpan { get { return RowCount; } set {} }

        public virtual Windows.UI.Xaml.DataTemplate getDataTemplate()
        {
            return null;
        }

        public int UnitHeight { get { return RowSpan * 72; } set { } }

    }
}
