using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Neo.Core;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The replication rules: which tables replicate, in which order (Sequence), in which direction
    /// (TransferDirection Both, Upload, Download or None; NeverReplicate) and how each belongs to a
    /// patient (&lt;Patient filterColumn&gt; with its join chain):
    /// &lt;tables&gt;&lt;table name="Person" Sequence="1" TransferDirection="Both"&gt;...&lt;/table&gt;&lt;/tables&gt;.
    /// A database holds its rules in the ReplicationSettings row "Replication.RuleConfig"; a cache
    /// server gets the master's rules when it registers with it.
    /// </summary>
    public static class ReplicationRuleConfig
    {
        /// <summary>The ReplicationSettings row holding the rules.</summary>
        public const string RuleConfigSetting = "Replication.RuleConfig";

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, string> Received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static string _configXml;

        /// <summary>
        /// Makes the rules of the database the ones in force: those its server sent at registration
        /// (<see cref="SetReplicationConfig"/>), else those the database holds. With refresh unset,
        /// rules already in force are kept.
        /// </summary>
        public static void LoadReplicationConfig(DBContext db, bool refresh)
        {
            lock (Sync)
            {
                if (!refresh && _configXml != null)
                {
                    return;
                }
                if (!Received.TryGetValue(db.ConnectString, out string xml))
                {
                    using (ObjectContext context = db.GetObjectContext(typeof(ReplicationRuleConfig).ToString(), true))
                    {
                        xml = new ReplicationSettingsFactory(context).FindFirst("Name = {0}", RuleConfigSetting)?.XmlValue;
                    }
                }
                if (string.IsNullOrEmpty(xml))
                {
                    throw new ReplicationConfigurationException(string.Format("No replication rules are configured in '{0}' database, '{1}' server.", db.Database, db.Server));
                }
                _configXml = xml;
            }
        }

        /// <summary>Keeps the rules that the server of the database sent, for <see cref="LoadReplicationConfig"/>.</summary>
        public static void SetReplicationConfig(DBContext db, string configXml)
        {
            lock (Sync)
            {
                if (string.IsNullOrEmpty(configXml))
                {
                    Received.Remove(db.ConnectString);
                }
                else
                {
                    Received[db.ConnectString] = configXml;
                }
            }
        }

        /// <summary>
        /// A copy of the rules in force without the tables that no entity class maps (they cannot be
        /// replicated by this build).
        /// </summary>
        public static XmlDocument GetConfigXmlWithEntityMapValidation()
        {
            string xml;
            lock (Sync)
            {
                xml = _configXml;
            }
            if (string.IsNullOrEmpty(xml))
            {
                throw new ReplicationConfigurationException("The replication rules have not been loaded.");
            }
            var document = new XmlDocument();
            document.LoadXml(xml);
            foreach (XmlElement table in document.SelectNodes("tables/table").OfType<XmlElement>().ToList())
            {
                if (!HasEntityMap(table.GetAttribute("name")))
                {
                    table.ParentNode.RemoveChild(table);
                }
            }
            return document;
        }

        /// <summary>
        /// The rule tables that a pass in that direction replicates, in Sequence order: not
        /// NeverReplicate, TransferDirection Both or that direction (Both when not given).
        /// </summary>
        public static List<XmlElement> GetTables(XmlDocument rules, bool isUpload)
        {
            return rules.SelectNodes("tables/table").OfType<XmlElement>()
                .Where(t =>
                {
                    bool never;
                    if (bool.TryParse(t.GetAttribute("NeverReplicate"), out never) && never)
                    {
                        return false;
                    }
                    string direction = t.GetAttribute("TransferDirection");
                    return string.IsNullOrEmpty(direction) || direction == "Both" || direction == (isUpload ? "Upload" : "Download");
                })
                .OrderBy(t =>
                {
                    int sequence;
                    return int.TryParse(t.GetAttribute("Sequence"), out sequence) ? sequence : 0;
                })
                .ToList();
        }

        private static bool HasEntityMap(string tableName)
        {
            try
            {
                return ObjectContext.EntityMapFactory.GetMap(tableName) != null;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
