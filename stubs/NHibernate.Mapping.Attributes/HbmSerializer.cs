// Stand-in for NHibernate.Mapping.Attributes' HbmSerializer: writes one NHibernate hbm.xml document
// from the mapping attributes of an assembly's classes. It writes classes ([Class]) and joined
// subclasses ([JoinedSubclass] + class-level [Key]) with their id + generator, properties,
// many-to-one and bags (member-level [Key] + [OneToMany]). Names, tables and columns left unset
// are left to NHibernate's defaults (member name, class name), as the original library does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace NHibernate.Mapping.Attributes
{
    public class HbmSerializer
    {
        private const string Ns = "urn:nhibernate-mapping-2.2";

        public static HbmSerializer Default { get; } = new HbmSerializer();

        /// <summary>Written as auto-import on the document; false keeps class names fully qualified in HQL.</summary>
        public bool HbmAutoImport { get; set; } = true;

        /// <summary>The hbm.xml of every mapped class of the assembly, superclasses first.</summary>
        public MemoryStream Serialize(Assembly assembly)
        {
            MemoryStream stream = new MemoryStream();
            Serialize(stream, assembly);
            stream.Position = 0;
            return stream;
        }

        public void Serialize(Stream stream, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            IEnumerable<Type> mapped = types
                .Where(t => IsMapped(t))
                .OrderBy(t => Depth(t)).ThenBy(t => t.FullName, StringComparer.Ordinal);

            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("hibernate-mapping", Ns);
                w.WriteAttributeString("auto-import", HbmAutoImport ? "true" : "false");
                foreach (Type type in mapped)
                    WriteClass(w, type);
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        private static bool IsMapped(Type type)
        {
            return type.IsDefined(typeof(ClassAttribute), false) || type.IsDefined(typeof(JoinedSubclassAttribute), false);
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (Type t = type.BaseType; t != null; t = t.BaseType)
                depth++;
            return depth;
        }

        private static string TypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        private static void WriteClass(XmlWriter w, Type type)
        {
            ClassAttribute cls = (ClassAttribute)type.GetCustomAttributes(typeof(ClassAttribute), false).FirstOrDefault();
            if (cls != null)
            {
                w.WriteStartElement("class", Ns);
                w.WriteAttributeString("name", TypeName(type));
                Optional(w, "table", cls.Table);
                if (cls.DynamicUpdate)
                    w.WriteAttributeString("dynamic-update", "true");
                if (!cls.Lazy)
                    w.WriteAttributeString("lazy", "false");
            }
            else
            {
                JoinedSubclassAttribute sub = (JoinedSubclassAttribute)type.GetCustomAttributes(typeof(JoinedSubclassAttribute), false).First();
                w.WriteStartElement("joined-subclass", Ns);
                w.WriteAttributeString("name", TypeName(type));
                w.WriteAttributeString("extends", TypeName(sub.ExtendsType ?? type.BaseType));
                Optional(w, "table", sub.Table);
                if (sub.DynamicUpdate)
                    w.WriteAttributeString("dynamic-update", "true");
                if (!sub.Lazy)
                    w.WriteAttributeString("lazy", "false");
                KeyAttribute key = (KeyAttribute)type.GetCustomAttributes(typeof(KeyAttribute), false).FirstOrDefault();
                WriteKey(w, key);
            }

            List<PropertyInfo> members = MappedMembers(type);
            // The id comes first in the hbm schema.
            foreach (PropertyInfo member in members)
            {
                IdAttribute id = (IdAttribute)member.GetCustomAttributes(typeof(IdAttribute), false).FirstOrDefault();
                if (id == null)
                    continue;
                w.WriteStartElement("id", Ns);
                w.WriteAttributeString("name", id.Name ?? member.Name);
                Optional(w, "column", id.Column);
                Optional(w, "unsaved-value", id.UnsavedValue);
                GeneratorAttribute generator = (GeneratorAttribute)member.GetCustomAttributes(typeof(GeneratorAttribute), false).FirstOrDefault();
                if (generator != null)
                {
                    w.WriteStartElement("generator", Ns);
                    w.WriteAttributeString("class", generator.Class);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            // The stub never reads Position: for each member it writes every property, then every
            // many-to-one, then every bag, whereas the library orders the attributes on a member
            // by their Position.
            foreach (PropertyInfo member in members)
            {
                foreach (PropertyAttribute p in member.GetCustomAttributes(typeof(PropertyAttribute), false))
                {
                    w.WriteStartElement("property", Ns);
                    w.WriteAttributeString("name", p.Name ?? member.Name);
                    Optional(w, "column", p.Column);
                    Optional(w, "type", p.TypeType != null ? TypeName(p.TypeType) : p.Type);
                    if (p.Length > 0)
                        w.WriteAttributeString("length", p.Length.ToString());
                    if (p.NotNull)
                        w.WriteAttributeString("not-null", "true");
                    if (p.Unique)
                        w.WriteAttributeString("unique", "true");
                    Optional(w, "unique-key", p.UniqueKey);
                    w.WriteEndElement();
                }
                foreach (ManyToOneAttribute m in member.GetCustomAttributes(typeof(ManyToOneAttribute), false))
                {
                    w.WriteStartElement("many-to-one", Ns);
                    w.WriteAttributeString("name", m.Name ?? member.Name);
                    Optional(w, "column", m.Column);
                    Optional(w, "class", m.ClassType != null ? TypeName(m.ClassType) : null);
                    if (m.NotNull)
                        w.WriteAttributeString("not-null", "true");
                    Optional(w, "cascade", m.Cascade);
                    if (m.Lazy != Laziness.Proxy)
                        w.WriteAttributeString("lazy", m.Lazy == Laziness.False ? "false" : "no-proxy");
                    if (m.Fetch != FetchMode.Unspecified)
                        w.WriteAttributeString("fetch", m.Fetch == FetchMode.Join ? "join" : "select");
                    w.WriteEndElement();
                }
                foreach (BagAttribute b in member.GetCustomAttributes(typeof(BagAttribute), false))
                {
                    w.WriteStartElement("bag", Ns);
                    w.WriteAttributeString("name", b.Name ?? member.Name);
                    if (b.Inverse)
                        w.WriteAttributeString("inverse", "true");
                    Optional(w, "cascade", b.Cascade);
                    WriteKey(w, (KeyAttribute)member.GetCustomAttributes(typeof(KeyAttribute), false).FirstOrDefault());
                    OneToManyAttribute many = (OneToManyAttribute)member.GetCustomAttributes(typeof(OneToManyAttribute), false).FirstOrDefault();
                    w.WriteStartElement("one-to-many", Ns);
                    w.WriteAttributeString("class", TypeName(many.ClassType));
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
            }
            w.WriteEndElement();
        }

        private static void WriteKey(XmlWriter w, KeyAttribute key)
        {
            w.WriteStartElement("key", Ns);
            w.WriteAttributeString("column", key != null && key.Column != null ? key.Column : "ID");
            w.WriteEndElement();
        }

        /// <summary>The properties declared on the type and on its unmapped base classes.</summary>
        private static List<PropertyInfo> MappedMembers(Type type)
        {
            List<PropertyInfo> members = new List<PropertyInfo>();
            for (Type t = type; t != null && (t == type || !IsMapped(t)); t = t.BaseType)
            {
                // The stub reads mapping attributes only from properties, so any mapping attribute
                // placed on a field is never written, even though the attributes allow fields; the
                // library also maps fields.
                members.AddRange(t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(p => p.IsDefined(typeof(BaseAttribute), false)));
            }
            return members;
        }

        private static void Optional(XmlWriter w, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                w.WriteAttributeString(name, value);
        }
    }
}
