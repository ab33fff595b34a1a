// Stand-in for the maker's data kernel serialization. File format (XML):
//   <DataModel>
//     <DataModelPart version="N"/>                     (N: the model's ModelPart Version; always the first element)
//     <Object id="0" type="EntityTypeName">
//       <Value name="Name" type=".NET type">text</Value> ...
//     </Object> ...
//     <Edge relation="R" parent="0" child="1"/> ...    (no parent: the child is a top node of R)
//   </DataModel>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace TorneTec.Hbc.Data.Kernel.Serialization
{
    public interface ISerializer : IDisposable
    {
        /// <summary>Adds the objects of the forests; everything is written, with the edges among them, on Dispose.</summary>
        void Serialize(params IForest<IObjectBase>[] forests);
    }

    public interface IDeserializer : IDisposable
    {
        /// <summary>Adds the file's objects (as new objects) and edges to the model.</summary>
        void Deserialize();
    }

    public class Serializer : ISerializer
    {
        private readonly DataModel model;
        private Stream stream;
        private readonly List<ModelObject> objects = new List<ModelObject>();
        private readonly HashSet<IObjectBase> added = new HashSet<IObjectBase>();

        private Serializer(DataModel model, Stream stream)
        {
            this.model = model;
            this.stream = stream;
        }

        public static ISerializer Create(Access kernel, Stream stream)
        {
            return new Serializer(kernel.Model, stream);
        }

        public void Serialize(params IForest<IObjectBase>[] forests)
        {
            foreach (IForest<IObjectBase> f in forests)
            {
                var visited = new HashSet<IObjectBase>();
                foreach (IObjectBase top in f.TopNodes) Walk(f, top, visited);
            }
        }

        private void Walk(IForest<IObjectBase> f, IObjectBase node, HashSet<IObjectBase> visited)
        {
            if (!visited.Add(node)) return;
            var o = node as ModelObject;
            if (o != null && added.Add(o)) objects.Add(o);
            foreach (IObjectBase child in f.Children(node)) Walk(f, child, visited);
        }

        public void Dispose()
        {
            if (stream == null) return;
            var ids = new Dictionary<IObjectBase, string>();
            var inv = CultureInfo.InvariantCulture;
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartElement("DataModel");
                w.WriteStartElement("DataModelPart");
                w.WriteAttributeString("version", model.Version.ToString(inv));
                w.WriteEndElement();
                foreach (ModelObject o in objects)
                {
                    ids[o] = ids.Count.ToString(inv);
                    w.WriteStartElement("Object");
                    w.WriteAttributeString("id", ids[o]);
                    w.WriteAttributeString("type", o.Type);
                    foreach (var v in o.Values.Where(v => v.Value is IConvertible))
                    {
                        Type t = v.Value.GetType();
                        w.WriteStartElement("Value");
                        w.WriteAttributeString("name", v.Key);
                        w.WriteAttributeString("type", t.Assembly == typeof(int).Assembly ? t.FullName : t.AssemblyQualifiedName);
                        w.WriteString(v.Value is double ? ((double)v.Value).ToString("R", inv)
                                    : v.Value is float ? ((float)v.Value).ToString("R", inv)
                                    : Convert.ToString(v.Value, inv));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                foreach (var r in model.Relations)
                {
                    foreach (IObjectBase c in r.Value.Top) WriteEdge(w, ids, r.Key, null, c);
                    foreach (var kv in r.Value.Kids)
                    {
                        foreach (IObjectBase c in kv.Value) WriteEdge(w, ids, r.Key, kv.Key, c);
                    }
                }
                w.WriteEndElement();
            }
            stream.Dispose();
            stream = null;
        }

        private static void WriteEdge(XmlWriter w, Dictionary<IObjectBase, string> ids, string relation, IObjectBase parent, IObjectBase child)
        {
            string p = null, c;
            if (!ids.TryGetValue(child, out c) || parent != null && !ids.TryGetValue(parent, out p)) return;
            w.WriteStartElement("Edge");
            w.WriteAttributeString("relation", relation);
            if (p != null) w.WriteAttributeString("parent", p);
            w.WriteAttributeString("child", c);
            w.WriteEndElement();
        }
    }

    public class Deserializer : IDeserializer
    {
        private readonly DataModel model;
        private readonly Stream stream;

        private Deserializer(DataModel model, Stream stream)
        {
            this.model = model;
            this.stream = stream;
        }

        public static IDeserializer Create(Access access, Stream stream)
        {
            return new Deserializer(access.Model, stream);
        }

        /// <summary>Throws if the stream is not such a file.</summary>
        public void Deserialize()
        {
            var doc = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
            doc.Load(stream);
            XmlElement root = doc.DocumentElement;
            if (root["DataModelPart"] == null) throw new InvalidDataException("The file holds no DataModelPart element.");
            var map = new Dictionary<string, IObjectBase>();
            foreach (XmlElement e in root.ChildNodes.OfType<XmlElement>())
            {
                if (e.Name == "Object")
                {
                    IObjectBase o = map[e.GetAttribute("id")] = model.CreateObject(e.GetAttribute("type"));
                    foreach (XmlElement v in e.ChildNodes.OfType<XmlElement>())
                    {
                        model.SetValue(o, v.GetAttribute("name"), DataModel.ConvertTo(v.InnerText, Type.GetType(v.GetAttribute("type"), true)));
                    }
                }
                else if (e.Name == "Edge")
                {
                    model.AddEdge(e.GetAttribute("relation"), e.HasAttribute("parent") ? map[e.GetAttribute("parent")] : null, map[e.GetAttribute("child")]);
                }
            }
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
