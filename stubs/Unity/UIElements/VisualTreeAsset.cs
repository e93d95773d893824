// Part of the stand-in of the Unity engine (stubs/Unity): VisualTreeAsset, read from the project's own UXML
// files. Tags (with or without a prefix such as ui:): VisualElement, Label, Button, TextField, ScrollView, Toggle,
// Template/Instance; any other tag is a plain VisualElement. Attributes: name, class, text, tooltip, value,
// focusable and style (display and visibility).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Each top-level element of the file becomes a child of the target. Template tags load their
    /// file again on every CloneTree. Instance places a copy of that template, or an empty
    /// container when the name is unknown.
    /// </summary>
    public class VisualTreeAsset : ScriptableObject
    {
        XElement root;
        string file;

        internal static VisualTreeAsset Load(string file)
        {
            if (!File.Exists(file)) return null;
            try
            {
                return new VisualTreeAsset { root = XDocument.Load(file).Root, file = file, name = Path.GetFileNameWithoutExtension(file) };
            }
            catch (XmlException e)
            {
                Debug.LogError(file + ": " + e.Message);
                return null;
            }
        }

        public TemplateContainer Instantiate()
        {
            TemplateContainer container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            Dictionary<string, VisualTreeAsset> templates = new Dictionary<string, VisualTreeAsset>();
            foreach (XElement x in root.Elements())
            {
                VisualElement e = Build(x, templates);
                if (e != null) target.Add(e);
            }
        }

        VisualElement Build(XElement x, Dictionary<string, VisualTreeAsset> templates)
        {
            VisualElement e;
            switch (x.Name.LocalName)
            {
                case "Template":
                    templates[(string)x.Attribute("name") ?? ""] = Load(Locate((string)x.Attribute("src") ?? ""));
                    return null;
                case "Instance":
                    templates.TryGetValue((string)x.Attribute("template") ?? "", out VisualTreeAsset template);
                    e = template != null ? template.Instantiate() : new TemplateContainer();
                    break;
                // Style sheets and attribute overrides are dropped, unlike UI Toolkit, which
                // applies them to the elements.
                case "Style":
                case "AttributeOverrides":
                    return null;
                case "Label": e = new Label(); break;
                case "Button": e = new Button(); break;
                case "TextField": e = new TextField(); break;
                case "ScrollView": e = new ScrollView(); break;
                case "Toggle": e = new Toggle(); break;
                default: e = new VisualElement(); break;
            }
            foreach (XAttribute a in x.Attributes()) Apply(e, a.Name.LocalName, a.Value);
            foreach (XElement child in x.Elements())
            {
                VisualElement c = Build(child, templates);
                if (c != null) e.Add(c);
            }
            return e;
        }

        // A template's src: a path under some Resources folder, else relative to this file.
        string Locate(string src)
        {
            src = src.Split('?')[0];
            int at = src.LastIndexOf("Resources/", StringComparison.Ordinal);
            if (at >= 0) return Path.Combine(Resources.Root, src.Substring(at + "Resources/".Length));
            return Path.Combine(Path.GetDirectoryName(file), src);
        }

        static void Apply(VisualElement e, string attribute, string value)
        {
            switch (attribute)
            {
                case "name": e.name = value; break;
                case "class":
                    foreach (string c in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
                    break;
                case "tooltip": e.tooltip = value; break;
                case "focusable": e.focusable = value == "true"; break;
                case "text":
                case "value":
                    if (e is TextElement t) t.text = value;
                    else if (e is TextField f) f.SetValueWithoutNotify(value);
                    else if (e is Toggle toggle) toggle.SetValueWithoutNotify(value == "true");
                    break;
                case "style":
                    foreach (string rule in value.Split(';'))
                    {
                        string[] pair = rule.Split(':');
                        if (pair.Length != 2) continue;
                        string key = pair[0].Trim(), setting = pair[1].Trim();
                        if (key == "display") e.style.display = setting == "none" ? DisplayStyle.None : DisplayStyle.Flex;
                        if (key == "visibility") e.style.visibility = setting == "hidden" ? Visibility.Hidden : Visibility.Visible;
                    }
                    break;
            }
        }
    }
}
