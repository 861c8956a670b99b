// A plain stand-in for Sitecore's API, written from this project's calls: databases in memory, the console for the browser.
using System.Globalization;
using Sitecore.Collections;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Sheer;

namespace Sitecore
{
    public static class Context
    {
        public static Database ContentDatabase;
        public static Language ContentLanguage = new("en");
        public static ClientPage ClientPage = new();
    }

    public static class DateUtil
    {
        public static string ToIsoDate(DateTime date) => date.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);

        public static DateTime IsoDateToDateTime(string isoDate, DateTime defaultValue) =>
            DateTime.TryParseExact(isoDate, "yyyyMMddTHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : defaultValue;
    }
}

namespace Sitecore.Configuration
{
    public static class Factory
    {
        private static Dictionary<string, Database> databases = new();

        /// <summary>
        /// An unknown name creates and caches a new empty database here. Sitecore's
        /// Factory.GetDatabase(name) throws for a database that is not configured.
        /// </summary>
        public static Database GetDatabase(string name) => databases.TryGetValue(name, out Database database) ? database : databases[name] = new(name);
    }
}

namespace Sitecore.Collections
{
    public class IDList : List<ID>;
}

namespace Sitecore.Globalization
{
    public record Language(string Name);
}

namespace Sitecore.Data
{
    public record ID(Guid Guid)
    {
        public override string ToString() => this.Guid.ToString("B");
    }

    // A database is its own DataManager, Properties and Items.
    public class Database(string name)
    {
        public string Name => name;
        public List<Item> Versions = new();
        public List<(ID ID, DateTime Date)> PublishQueue = new();
        public Dictionary<(Database Target, Language Language), DateTime> LastPublishDates = new();

        public Database DataManager => this;
        public Database Properties => this;
        public Database Items => this;
        public Language[] Languages => this.Versions.Select(version => version.Language).Distinct().ToArray();

        public IDList GetPublishQueue(DateTime from, DateTime to)
        {
            IDList ids = new();
            ids.AddRange(this.PublishQueue.Where(entry => entry.Date >= from && entry.Date <= to).Select(entry => entry.ID).Distinct());
            return ids;
        }

        public DateTime GetLastPublishDate(Database target, Language language) => this.LastPublishDates.GetValueOrDefault((target, language));

        public Item this[ID id] => this[id, Context.ContentLanguage];

        public Item this[string path] => this.Versions.Where(version => version.Path == path).Select(version => this[version.ID]).FirstOrDefault();

        public Item this[ID id, Language language]
        {
            get
            {
                Item[] versions = this.Versions.Where(version => version.ID == id).ToArray();
                return versions.Where(version => version.Language == language).MaxBy(version => version.Number)
                    ?? versions.Select(version => version with { Language = language, Number = 0, Revision = "" }).FirstOrDefault();
            }
        }
    }
}

namespace Sitecore.Data.Items
{
    // An item version is its own Version, Paths, Appearance, Statistics and Publishing.
    public record Item(Database Database, ID ID, string Path, Language Language, int Number, string Revision, string Icon, DateTime ValidFrom)
    {
        public string Name => this.Path[(this.Path.LastIndexOf('/') + 1)..];
        public Item Version => this;
        public Item Paths => this;
        public Item Appearance => this;
        public Item Statistics => this;
        public Item Publishing => this;
        public string Uri => $"sitecore://{this.Database.Name}/{this.ID}?lang={this.Language.Name}&ver={this.Number}";

        /// <summary>
        /// requireApproved is ignored in this stub, so only the date and version number count.
        /// Sitecore also applies workflow approval when it is true.
        /// </summary>
        public Item GetValidVersion(DateTime date, bool requireApproved) =>
            this.Database.Versions.Where(version => version.ID == this.ID && version.Language == this.Language && version.ValidFrom <= date).MaxBy(version => version.Number);
    }
}

namespace Sitecore.Text
{
    public class UrlString
    {
        private List<string> parameters = new();

        public void Add(string name, string value) => this.parameters.Add(name + "=" + value);

        public override string ToString() => string.Join("&", this.parameters);
    }
}

namespace Sitecore.Web.UI.Framework
{
    public static class Windows
    {
        public static void Close() => Console.WriteLine("Close");

        public static void RunApplication(string application, string parameters) => Console.WriteLine($"RunApplication {application} {parameters}");
    }
}

namespace Sitecore.Web.UI.Sheer
{
    public class BaseForm
    {
        protected virtual void OnLoad(EventArgs args)
        {
        }

        protected virtual void OnPreRender(EventArgs args)
        {
        }
    }

    public class HandleMessageAttribute(string message) : Attribute
    {
        public string Message => message;
    }

    public class Message;

    // The client page is its own ClientResponse.
    public class ClientPage
    {
        public bool IsEvent;
        public ClientPage ClientResponse => this;

        public void AddControl(Control parent, Control control) => parent.Controls.Add(control);

        public void Alert(string text) => Console.WriteLine($"Alert {text}");

        public void SetOuterHtml(string id, Control control)
        {
            Console.WriteLine(id);
            foreach (ListviewItem row in control.Controls.OfType<ListviewItem>())
            {
                Console.WriteLine($"  {row.Header} {string.Join(" ", row.ColumnValues.Values)}");
            }
        }
    }
}

namespace Sitecore.Web.UI.HtmlControls
{
    public class Control
    {
        private static int lastID;
        public string ID;
        public List<Control> Controls = new();

        public static string GetUniqueID(string prefix) => prefix + ++lastID;
    }

    public class ListviewItem : Control
    {
        public string Header;
        public string Icon;
        public Dictionary<string, object> ColumnValues = new();
    }

    public class Listview : Control
    {
        public event EventHandler OnSelectionChanged;
        public ListviewItem[] SelectedItems = [];

        // The host selects a row, as the browser does.
        public void Select(int index)
        {
            this.SelectedItems = [(ListviewItem)this.Controls[index]];
            this.OnSelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DatePicker : Control
    {
        public string Value;
    }

    public class Literal : Control
    {
        public string Text
        {
            // A write-only setter that prints the ID and text. Sitecore's Literal keeps the text,
            // which can be read back, and renders it into the page.
            set => Console.WriteLine($"{this.ID} {value}");
        }
    }

    public class DataContext : Control
    {
        public string DataViewName;
        public string Root;

        public void SetFolder(string uri) => Console.WriteLine($"SetFolder {uri}");
    }

    public class DataTreeview : Control;

    public class ContextMenu : Control;
}
