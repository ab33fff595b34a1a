// Stand-in for the maker's framework: the XML command interpreter (SimpleInterpreter, its scopes and
// commands) that the GUI configuration and the views are set up with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>Variables of one level; other names are looked up in the enclosing scope.</summary>
    public class Scope
    {
        private readonly Dictionary<string, object> variables;
        internal readonly Scope Parent;

        public Scope(Scope parent, IDictionary<string, object> variables)
        {
            Parent = parent;
            this.variables = new Dictionary<string, object>(variables);
        }

        public object Contents(string name)
        {
            object v;
            return variables.TryGetValue(name, out v) ? v : Parent?.Contents(name);
        }
    }

    /// <summary>A command: what it does with its element. Its description of use is not kept: nothing reads it.</summary>
    public class DocumentedCommand
    {
        public Functor<XmlNode, object> CommandFunctor;

        public DocumentedCommand(string description) { }
        public void AddAttribute<T>(string name, string text, string values) { }
        public void AddRole<T>(string name, string text, string values) { }
        public void AddMultiRole<T>(string name, string text, string values) { }
        public void AddArgument<T>(string name, string text, string values) { }
        public void SetReturn<T>(string text, string values) { }
        public void AddIndex(params string[] words) { }
    }

    /// <summary>
    /// Interprets XML: each element runs the command registered under its name. Commands read
    /// attributes, the Role of child elements and the variables of the current scope.
    /// </summary>
    public class SimpleInterpreter
    {
        private readonly Dictionary<string, DocumentedCommand> commands = new Dictionary<string, DocumentedCommand>();
        public Scope CurrentScope { get; private set; }

        public SimpleInterpreter() { CurrentScope = new Scope(null, new Dictionary<string, object>()); }

        /// <summary>Registers (or replaces) the command for elements of this name.</summary>
        public void AddInterpreterFunctor(string name, DocumentedCommand command) { commands[name] = command; }

        /// <summary>
        /// Interprets an XML text (starting with '&lt;') or the XML file of that name. A root element
        /// that names no command is a container: its children are interpreted, the last result returned.
        /// </summary>
        public object Interpret(string xmlTextOrFileName)
        {
            var doc = new XmlDocument { XmlResolver = null };
            if (xmlTextOrFileName.TrimStart().StartsWith("<"))
            {
                doc.LoadXml(xmlTextOrFileName);
            }
            else
            {
                using (Stream s = File.OpenRead(xmlTextOrFileName))
                {
                    doc.Load(s);
                }
            }
            XmlNode root = doc.DocumentElement;
            if (commands.ContainsKey(root.Name))
            {
                return Interpret(root);
            }
            object result = null;
            foreach (XmlNode child in root.ChildNodes)
            {
                result = Interpret(child) ?? result;
            }
            return result;
        }

        /// <summary>Runs the element's command; other nodes (text, comments) give null.</summary>
        public object Interpret(XmlNode node)
        {
            DocumentedCommand command;
            if (node.NodeType != XmlNodeType.Element)
            {
                return null;
            }
            if (!commands.TryGetValue(node.Name, out command))
            {
                throw new InvalidOperationException("No interpreter command for <" + node.Name + ">");
            }
            return command.CommandFunctor(node);
        }

        /// <summary>Interprets node in a new scope holding the given variables (e.g. Args, sender, menu).</summary>
        public object Interpret(XmlNode node, IDictionary<string, object> variables)
        {
            CurrentScope = new Scope(CurrentScope, variables);
            try
            {
                return Interpret(node);
            }
            finally
            {
                CurrentScope = CurrentScope.Parent;
            }
        }

        public object VariableContents(string name) { return CurrentScope.Contents(name); }
        public string GetNameAttribute(XmlNode node) { return GetStringAttribute(node, "Name"); }
        public string GetRoleAttribute(XmlNode node) { return GetStringAttribute(node, "Role"); }

        public string GetStringAttribute(XmlNode node, string name, string defaultValue = null)
        {
            XmlAttribute a = node.Attributes?[name];
            return a == null ? defaultValue : a.Value;
        }

        public bool GetBoolAttribute(XmlNode node, string name, bool defaultValue)
        {
            string s = GetStringAttribute(node, name);
            return s == null ? defaultValue : bool.Parse(s);
        }

        /// <summary>A functor of the Args (its one parameter an IFunction&lt;string, object&gt;) applied to args; other values as they are.</summary>
        public static object ApplyToArgs(object value, object args)
        {
            var d = value as Delegate;
            ParameterInfo[] ps = d?.GetType().GetMethod("Invoke").GetParameters();
            if (ps == null || ps.Length != 1 || ps[0].ParameterType != typeof(IFunction<string, object>))
            {
                return value;
            }
            try
            {
                return d.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>value (or what a functor of the Args gives) as a function: an IFunction, an IProperty's getter or a Functor.</summary>
        public IFunction<A, R> ConvertToIFunction<A, R>(XmlNode node, object value)
        {
            value = ApplyToArgs(value, VariableContents("Args"));
            var p = value as IProperty<A, R>;
            var f = value as Functor<A, R>;
            return Checked(node, p != null ? p.GetterFunction : f != null ? new Function<A, R>(f) : value as IFunction<A, R>, value);
        }

        /// <summary>value (or what a functor of the Args gives) as a property.</summary>
        public IProperty<K, V> ConvertToIProperty<K, V>(XmlNode node, object value)
        {
            value = ApplyToArgs(value, VariableContents("Args"));
            return Checked(node, value as IProperty<K, V>, value);
        }

        private static T Checked<T>(XmlNode node, T converted, object value) where T : class
        {
            if (converted == null && value != null)
            {
                throw new InvalidCastException("<" + node.Name + "> gives " + value.GetType().Name + ", not " + typeof(T).Name);
            }
            return converted;
        }
    }
}
