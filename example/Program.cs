// Plays Sitecore's part: fills the databases from CONTENT, builds the form from LAYOUT and serves a request for each EVENT.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Sitecore;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Sheer;

// Parses a yyyyMMddTHHmmss stamp with the invariant culture; malformed text gives
// DateTime.MinValue instead of throwing.
DateTime Date(string isoDate) => DateUtil.IsoDateToDateTime(isoDate, DateTime.MinValue);
// Builds the ID from the MD5 hash of the path, so every line naming the same path gets the same
// ID. This lets versions and queue entries share an item without an ID column.
ID IdOf(string path) => new ID(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path))));

// Blank lines and lines starting with # are skipped, and fields are split on single spaces. Field
// 0 names the database, and field 1 picks the kind of line: "queue" takes a path and a date;
// "published" takes a target database, a language and a date; any other value is an item path,
// followed by language, version number, revision, icon and valid-from date.
foreach (string[] fields in File.ReadLines(args[0]).Where(line => line != "" && !line.StartsWith('#')).Select(line => line.Split(' ')))
{
    Database database = Factory.GetDatabase(fields[0]);
    if (fields[1] == "queue")
    {
        database.PublishQueue.Add((IdOf(fields[2]), Date(fields[3])));
    }
    else if (fields[1] == "published")
    {
        // Keyed by target database and language, so a repeated line overwrites the earlier date.
        database.LastPublishDates[(Factory.GetDatabase(fields[2]), new Language(fields[3]))] = Date(fields[4]);
    }
    else
    {
        database.Versions.Add(new Item(database, IdOf(fields[1]), fields[1], new Language(fields[2]), int.Parse(fields[3]), fields[4], fields[5], Date(fields[6])));
    }
}

Context.ContentDatabase = Factory.GetDatabase("master");
XElement layout = XElement.Load(args[1]);
// The Type attribute of the single CodeBeside element names the form class. Single throws if there
// are zero or several, and true makes Type.GetType throw when the class is not found.
Type formType = Type.GetType(layout.Descendants("CodeBeside").Single().Attribute("Type").Value, true);
object form = Activator.CreateInstance(formType);
BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
Dictionary<string, Control> controls = new();
foreach (XElement element in layout.Descendants().Where(element => element.Attribute("ID") != null))
{
    // The element name is used as a class name in the HtmlControls namespace, so an element
    // Listview with ID ItemList becomes a Listview stored in the form field ItemList. If no field
    // has that name, GetField gives null and SetValue throws.
    Control control = (Control)Activator.CreateInstance(typeof(Control).Assembly.GetType(typeof(Control).Namespace + "." + element.Name, true));
    control.ID = element.Attribute("ID").Value;
    formType.GetField(control.ID, members).SetValue(form, control);
    controls[control.ID] = control;
}

void Call(string name, params object[] arguments) => formType.GetMethod(name, members).Invoke(form, arguments);
// OnLoad and then OnPreRender run once while IsEvent is still false, as on the first page load;
// every later request runs with IsEvent true.
Call("OnLoad", EventArgs.Empty);
Call("OnPreRender", EventArgs.Empty);
Context.ClientPage.IsEvent = true;
// Each argument after the layout is one request. "Name=value" selects row value of a Listview,
// which raises its selection event, or sets a DatePicker's Value. A name starting with "local:"
// runs the method whose HandleMessage attribute matches it. Any other name is called as a method
// with no arguments.
foreach (string[] request in args.Skip(2).Select(request => request.Split('=')))
{
    if (request.Length == 2 && controls[request[0]] is Listview listview)
    {
        listview.Select(int.Parse(request[1]));
    }
    else if (request.Length == 2)
    {
        ((DatePicker)controls[request[0]]).Value = request[1];
    }
    else if (request[0].StartsWith("local:"))
    {
        formType.GetMethods(members).Single(method => method.GetCustomAttribute<HandleMessageAttribute>()?.Message == request[0]).Invoke(form, [new Message()]);
    }
    else
    {
        Call(request[0]);
    }
}
