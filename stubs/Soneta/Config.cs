// Plain stand-in of the host ERP's configuration tree (Soneta.Config); it is not the host. The tree lives in the database.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;

namespace Soneta.Config
{
    public enum AttributeType { Int, Bool, String, Guid }

    public enum CfgNodeType { Attributes, Values }

    public class CfgManager
    {
        public CfgManager(Session session) { Root = session.Database.Konfiguracja; }
        public CfgNode Root { get; }
    }

    public class CfgNode
    {
        private readonly List<CfgNode> wezly = new List<CfgNode>();
        private readonly List<CfgAttribute> atrybuty = new List<CfgAttribute>();

        internal CfgNode(string name, CfgNodeType type) { Name = name; }

        public string Name { get; }

        /// <summary>
        /// The create argument is ignored: a missing node gives null here even when create is true,
        /// whereas the host then adds the node.
        /// </summary>
        public CfgNode FindSubNode(string name, bool create) => wezly.FirstOrDefault(n => n.Name == name);

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var node = new CfgNode(name, type);
            wezly.Add(node);
            return node;
        }

        public CfgAttribute FindAttribute(string name, bool create) => atrybuty.FirstOrDefault(a => a.Name == name);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var attr = new CfgAttribute { Name = name, Value = value };
            atrybuty.Add(attr);
            return attr;
        }
    }

    public class CfgAttribute
    {
        public string Name { get; internal set; }
        public object Value { get; set; }
    }
}
