// STAND-IN for the Visual Studio UWP XAML compiler's first pass, which no registry serves.
// Compiled with Csc into obj/ by XamlPass1.targets, then loaded as an MSBuild task; see the comment there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class XamlPass1 : Task
{
    const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

    static readonly string[] DefaultNamespaces = {
        "Windows.UI.Xaml.Controls", "Windows.UI.Xaml.Controls.Primitives", "Windows.UI.Xaml",
        "Windows.UI.Xaml.Documents", "Windows.UI.Xaml.Shapes", "Windows.UI.Xaml.Media",
        "Windows.UI.Xaml.Media.Imaging", "Windows.UI.Xaml.Media.Animation", "Windows.UI.Xaml.Input",
        "Windows.UI.Xaml.Controls.Maps", "Windows.UI.Xaml.Data" };

    public ITaskItem[] XamlFiles { get; set; }
    public ITaskItem[] References { get; set; }
    public string ApplicationDefinition { get; set; }
    public string OutputDirectory { get; set; }
    [Output] public ITaskItem[] Generated { get; set; }

    // full type name -> (base type full name, event names)
    readonly Dictionary<string, KeyValuePair<string, HashSet<string>>> m_Types = new Dictionary<string, KeyValuePair<string, HashSet<string>>>();
    // x:Class -> the framework type of its XAML root, for project types used as elements
    readonly Dictionary<string, string> m_ProjectTypes = new Dictionary<string, string>();

    public override bool Execute()
    {
        foreach (ITaskItem reference in References)
        {
            string name = Path.GetFileName(reference.ItemSpec);
            if (name.StartsWith("Microsoft.Windows.", StringComparison.OrdinalIgnoreCase))
                ReadTypes(reference.ItemSpec);
        }
        foreach (ITaskItem xaml in XamlFiles)
        {
            XElement root = XDocument.Load(xaml.GetMetadata("FullPath")).Root;
            XAttribute cls = root.Attribute(XName.Get("Class", XamlNs));
            if (cls != null && root.Name.NamespaceName == PresentationNs)
                m_ProjectTypes[cls.Value] = TypeName(root);
        }
        Directory.CreateDirectory(OutputDirectory);
        List<ITaskItem> generated = new List<ITaskItem>();
        foreach (ITaskItem xaml in XamlFiles)
        {
            string path = xaml.GetMetadata("FullPath");
            string code;
            try
            {
                code = Generate(xaml, path);
            }
            catch (Exception ex)
            {
                Log.LogError(null, "XAML", null, path, 0, 0, 0, 0, ex.Message);
                continue;
            }
            if (code == null)
                continue;
            string outFile = Path.Combine(OutputDirectory, xaml.ItemSpec.Replace('\\', '_').Replace('/', '_') + ".g.cs");
            if (!File.Exists(outFile) || File.ReadAllText(outFile) != code)
                File.WriteAllText(outFile, code);
            generated.Add(new TaskItem(outFile));
        }
        Generated = generated.ToArray();
        return !Log.HasLoggedErrors;
    }

    void ReadTypes(string file)
    {
        using (PEReader pe = new PEReader(File.OpenRead(file)))
        {
            MetadataReader md = pe.GetMetadataReader();
            foreach (TypeDefinitionHandle handle in md.TypeDefinitions)
            {
                TypeDefinition type = md.GetTypeDefinition(handle);
                string full = md.GetString(type.Namespace) + "." + md.GetString(type.Name);
                HashSet<string> events = new HashSet<string>();
                foreach (EventDefinitionHandle e in type.GetEvents())
                {
                    string name = md.GetString(md.GetEventDefinition(e).Name);
                    events.Add(name);
                }
                string baseName = null;
                if (!type.BaseType.IsNil && type.BaseType.Kind == HandleKind.TypeReference)
                {
                    TypeReference br = md.GetTypeReference((TypeReferenceHandle)type.BaseType);
                    baseName = md.GetString(br.Namespace) + "." + md.GetString(br.Name);
                }
                else if (!type.BaseType.IsNil && type.BaseType.Kind == HandleKind.TypeDefinition)
                {
                    TypeDefinition bd = md.GetTypeDefinition((TypeDefinitionHandle)type.BaseType);
                    baseName = md.GetString(bd.Namespace) + "." + md.GetString(bd.Name);
                }
                m_Types[full] = new KeyValuePair<string, HashSet<string>>(baseName, events);
            }
        }
    }

    string TypeName(XElement element)
    {
        string ns = element.Name.NamespaceName;
        string local = element.Name.LocalName;
        if (ns == PresentationNs)
        {
            foreach (string candidate in DefaultNamespaces)
                if (m_Types.ContainsKey(candidate + "." + local))
                    return candidate + "." + local;
            throw new Exception("Unknown XAML type " + local);
        }
        if (ns.StartsWith("using:"))
            return ns.Substring(6) + "." + local;
        return null;
    }

    /// <summary>
    /// A project type binds the events of its framework base: its XAML root's type, else
    /// FrameworkElement; a member of the same name in its code is not a XAML event.
    /// </summary>
    string EventTarget(string typeName)
    {
        if (m_Types.ContainsKey(typeName))
            return typeName;
        string root;
        return m_ProjectTypes.TryGetValue(typeName, out root) ? root : "Windows.UI.Xaml.FrameworkElement";
    }

    bool IsEvent(string typeName, string member)
    {
        for (string t = typeName; t != null && m_Types.ContainsKey(t); t = m_Types[t].Key)
            if (m_Types[t].Value.Contains(member))
                return true;
        return false;
    }

    static bool IsPropertyElement(XElement element)
    {
        return element.Name.LocalName.Contains(".");
    }

    static bool IsTemplate(XElement element)
    {
        return element.Name.LocalName.EndsWith("Template") && !IsPropertyElement(element);
    }

    string Generate(ITaskItem item, string path)
    {
        XDocument doc = XDocument.Load(path);
        XElement root = doc.Root;
        XAttribute cls = root.Attribute(XName.Get("Class", XamlNs));
        if (cls == null)
            return null;
        string className = cls.Value;
        int dot = className.LastIndexOf('.');
        string ns = dot < 0 ? null : className.Substring(0, dot);
        string shortName = className.Substring(dot + 1);
        string rootType = TypeName(root);
        bool isApp = string.Equals(path, ApplicationDefinition, StringComparison.OrdinalIgnoreCase);

        List<string> fields = new List<string>();
        List<string> finds = new List<string>();
        List<string> connects = new List<string>();
        int connectionId = 0;
        Walk(root, true, false, rootType, fields, finds, connects, ref connectionId);

        string link = item.GetMetadata("Link");
        string relative = string.IsNullOrEmpty(link) ? item.ItemSpec : link;
        string uri = "ms-appx:///" + relative.Replace('\\', '/');

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("// <auto-generated> by stubs/XamlPass1, the stand-in for the UWP XAML compiler, from " + relative.Replace('\\', '/') + " </auto-generated>");
        if (ns != null)
            sb.AppendLine("namespace " + ns + " {");
        sb.AppendLine("partial class " + shortName + " : global::" + rootType + ", global::Windows.UI.Xaml.Markup.IComponentConnector {");
        foreach (string field in fields)
            sb.AppendLine("    " + field);
        sb.AppendLine("    private bool _contentLoaded;");
        sb.AppendLine("    public void InitializeComponent() {");
        sb.AppendLine("        if (_contentLoaded) return;");
        sb.AppendLine("        _contentLoaded = true;");
        sb.AppendLine("        global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri(\"" + uri + "\"), global::Windows.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);");
        foreach (string find in finds)
            sb.AppendLine("        " + find);
        sb.AppendLine("    }");
        sb.AppendLine("    public void Connect(int connectionId, object target) {");
        if (connects.Count > 0)
        {
            sb.AppendLine("        switch (connectionId) {");
            foreach (string connect in connects)
                sb.AppendLine("        " + connect);
            sb.AppendLine("        }");
        }
        sb.AppendLine("        this._contentLoaded = true;");
        sb.AppendLine("    }");
        if (isApp)
            sb.AppendLine("    static void Main(string[] args) { global::Windows.UI.Xaml.Application.Start((p) => new " + shortName + "()); }");
        sb.AppendLine("}");
        if (ns != null)
            sb.AppendLine("}");
        return sb.ToString();
    }

    void Walk(XElement element, bool isRoot, bool inTemplate, string rootType, List<string> fields, List<string> finds, List<string> connects, ref int connectionId)
    {
        if (!IsPropertyElement(element))
        {
            string type = TypeName(element);
            XAttribute name = element.Attribute(XName.Get("Name", XamlNs)) ?? element.Attribute("Name");
            if (name != null && !inTemplate && !isRoot && type != null)
            {
                XAttribute modifier = element.Attribute(XName.Get("FieldModifier", XamlNs));
                fields.Add((modifier == null ? "private" : modifier.Value.ToLowerInvariant()) + " global::" + type + " " + name.Value + ";");
                finds.Add(name.Value + " = (global::" + type + ")this.FindName(\"" + name.Value + "\");");
            }
            if (!inTemplate && type != null)
            {
                string targetType = EventTarget(isRoot ? rootType : type);
                foreach (XAttribute attribute in element.Attributes())
                {
                    if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || attribute.Name.LocalName.Contains("."))
                        continue;
                    if (!IsEvent(targetType, attribute.Name.LocalName))
                        continue;
                    connectionId++;
                    connects.Add("case " + connectionId + ": ((global::" + targetType + ")target)." + attribute.Name.LocalName + " += this." + attribute.Value + "; break;");
                }
            }
        }
        bool childInTemplate = inTemplate || IsTemplate(element);
        foreach (XElement child in element.Elements())
            Walk(child, false, childInTemplate, rootType, fields, finds, connects, ref connectionId);
    }
}
