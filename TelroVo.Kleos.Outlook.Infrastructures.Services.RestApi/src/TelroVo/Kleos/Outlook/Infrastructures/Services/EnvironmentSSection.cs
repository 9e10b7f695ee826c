using System.Collections.Generic;
using System.Configuration;
using TelroVo.Kleos.Outlook.Infrastractures;
using XmlReader = System.Xml.XmlReader;
using XmlNode = System.Xml.XmlNode;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Builds the environment list from each child element of the section; comments and other
    /// nodes are skipped. "name" and "uri" are
    /// required, because a missing attribute throws. "isDefault" is optional and defaults to false;
    /// when present, bool.Parse accepts only "true" or "false" in any case.
    /// </summary>
    public class EnvironmentSSection : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            List<IKleosEnvironment> environments = new List<IKleosEnvironment>();
            foreach (XmlNode node in section.ChildNodes)
            {
                if (node.NodeType != System.Xml.XmlNodeType.Element)
                    continue;
                environments.Add(new Environment()
                {
                    Name = node.Attributes["name"].Value,
                    Uri = node.Attributes["uri"].Value,
                    IsDefault = node.Attributes["isDefault"] == null ? false : bool.Parse(node.Attributes["isDefault"].Value)
                }   );
            }
            return environments;
        }
    }

   
    public class Environment : IKleosEnvironment
    {
        public string Name { get ; set; }

       public string Uri { get; set; }

        public bool IsDefault { get; set; }
    }

}
