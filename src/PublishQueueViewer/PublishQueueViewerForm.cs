/*
 * A Sheer UI dialog that shows which items are waiting to be published from the content database
 * to the web database. Start and End read two date pickers and fall back to defaults. Refresh
 * passes them to PublishHelper, rebuilds the list view and sends its new HTML to the browser. Each
 * row stores a path, language and version, which OnOpen and the selection handler read back to
 * open the Content editor or move the tree to that item.
 */
using System;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Text;
using Sitecore.Web.UI.Sheer;
using Sitecore.Web.UI.HtmlControls;

namespace Sitecore.ZALLEVIO.Samples.PublishQueueViewer
{
     public class PublishQueueViewerForm: BaseForm
     {
        /// <summary>
        /// When the picker holds no parsable ISO date, the range starts at the last publish from
        /// source to target in the current content language.
        /// </summary>
        protected System.DateTime Start
        {
            get
            {
                System.DateTime defaultDate = source.Properties.GetLastPublishDate(target, Context.ContentLanguage);
                return DateUtil.IsoDateToDateTime(StartDatePicker.Value, defaultDate);
            }
            set
            {
                this.StartDatePicker.Value = DateUtil.ToIsoDate(value);
            }
        }

        /// <summary>
        /// Defaults to one day after now, so versions becoming valid within the next day are
        /// included.
        /// </summary>
        protected System.DateTime End
        {
            get
            {
                System.DateTime defaultDate = System.DateTime.Now.AddDays(1.0);
                return DateUtil.IsoDateToDateTime(EndDatePicker.Value, defaultDate);
            }
            set
            {
                this.EndDatePicker.Value = DateUtil.ToIsoDate(value);
            }
        }

        protected Sitecore.Web.UI.HtmlControls.DatePicker StartDatePicker;
        protected Sitecore.Web.UI.HtmlControls.DatePicker EndDatePicker;
        protected Sitecore.Web.UI.HtmlControls.Listview ItemList;
        protected Sitecore.Web.UI.HtmlControls.ContextMenu FileListContextMenu;
        protected Sitecore.Web.UI.HtmlControls.DataContext TreeviewDataContext;
        protected Sitecore.Web.UI.HtmlControls.DataTreeview Treeview;
        protected Sitecore.Web.UI.HtmlControls.Literal NumberOfItems;

        private Database source;
        private Database target;

        private PublishHelper publishHelper;

        public PublishQueueViewerForm()
        {
            this.source = Context.ContentDatabase;
            this.target = Sitecore.Configuration.Factory.GetDatabase("web");
            this.publishHelper = new PublishHelper(this.source, this.target);
        }

        protected override void OnLoad(EventArgs args)
        {
            base.OnLoad(args);

            // The tree settings are applied only on the first request, while the selection handler
            // is attached on every load, postback events included.
            if (!Context.ClientPage.IsEvent)
            {
                this.TreeviewDataContext.DataViewName = "Master";
                this.TreeviewDataContext.Root = this.source.Items["/sitecore"].ID.ToString();
            }

            this.ItemList.OnSelectionChanged += this.ItemList_OnSelectionChanged;
        }

        protected override void OnPreRender(EventArgs args)
        {
            // On postbacks the list is refreshed through the local:show message instead, so it is
            // built automatically only on the initial page.
            if (!Context.ClientPage.IsEvent)
            {
                this.Refresh();
            }

            base.OnPreRender(args);
        }

        [HandleMessage("local:show")]
        protected void Show(Message message)
        {
            this.Refresh();
        }

        [HandleMessage("local:close")]
        protected void Close(Message message)
        {
            Web.UI.Framework.Windows.Close();
        }

        protected void OnOpen()
        {
            // With several rows selected, only the first one is opened.
            if (this.ItemList.SelectedItems.Length == 0)
            {
                Context.ClientPage.ClientResponse.Alert("Please select an item first");
                return;
            }

            ListviewItem selectedItem = this.ItemList.SelectedItems[0];
            Item item = this.source.Items[selectedItem.ColumnValues["path"] as string];
            string id = item.ID.ToString();
            string language = selectedItem.ColumnValues["language"] as string;
            string version = selectedItem.ColumnValues["version"] as string;

            this.OpenInternal(id, language, version);
        }

        protected void OpenInternal(string id, string language, string version)
        {
            UrlString urlString = new UrlString();
            urlString.Add("id", id);
            // The item and folder parameters get the same ID, while la and vs carry the language
            // name and version number taken from the row.
            urlString.Add("fo", id);
            urlString.Add("la", language);
            urlString.Add("vs", version);
            Web.UI.Framework.Windows.RunApplication("Content editor", urlString.ToString());
        }

        protected void FillItemList(Item[] items)
        {
            // A null result leaves the list empty and NumberOfItems showing its previous text.
            if (items == null)
            {
                return;
            }

            foreach (Item item in items)
            {
                ListviewItem listItem = new ListviewItem();
                Context.ClientPage.AddControl(this.ItemList, listItem);
                listItem.ID = Sitecore.Web.UI.HtmlControls.Control.GetUniqueID("I");
                listItem.Header = item.Name;
                listItem.Icon = item.Appearance.Icon;
                // These three column values are the keys that OnOpen and
                // ItemList_OnSelectionChanged read back, so renaming one breaks both.
                listItem.ColumnValues["path"] = item.Paths.Path;
                listItem.ColumnValues["language"] = item.Language.Name;
                listItem.ColumnValues["version"] = item.Version.Number.ToString();
            }

            if (items.Length == 1)
            {
                this.NumberOfItems.Text = "1 item";
            }
            else
            {
                this.NumberOfItems.Text = items.Length.ToString() + " items";
            }
        }

        protected void Refresh()
        {
            // Old rows are cleared so that each refresh shows only the current queue. SetOuterHtml
            // then replaces the list element in the browser with the rebuilt control.
            this.ItemList.Controls.Clear();
            Item[] items = this.publishHelper.GetPublishingItems(this.Start, this.End);
            this.FillItemList(items);
            Context.ClientPage.ClientResponse.SetOuterHtml("ItemList", this.ItemList);
        }

        private void ItemList_OnSelectionChanged(object sender, EventArgs e)
        {
            // A selection of zero rows or of several rows leaves the tree where it is.
            if (this.ItemList.SelectedItems.Length != 1)
            {
                return;
            }

            Item item = this.source.Items[this.ItemList.SelectedItems[0].ColumnValues["path"] as string];
            this.TreeviewDataContext.SetFolder(item.Uri);
        }
    }
}
