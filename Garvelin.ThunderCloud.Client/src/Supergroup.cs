/*
 * Holds a supergroup read from XML, with its members, missions and classes. Update overwrites this
 * instance in place from another instance and then raises GroupUpdated, so code that keeps a
 * reference to this object can react to the new contents.
 */
using Garvelin.IO;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Garvelin.ThunderCloud.Client
{
    public class Supergroup
    {
        public event EventHandler GroupUpdated;

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlArray("users")]
        [XmlArrayItem("user")]
        public List<GroupMember> GroupMembers { get; set; }
        [XmlArray("missions")]
        [XmlArrayItem("mission")]
        public List<SupergroupMission> Missions { get; set; }
        [XmlArray("classes")]
        [XmlArrayItem("class")]
        public List<SupergroupClass> Classes { get; set; }

        /// <summary>
        /// If that is null, nothing is copied, but GroupUpdated is still raised.
        /// </summary>
        public void Update(Supergroup that)
        {
            if (that != null)
            {
                this.Id = that.Id;
                this.Name = that.Name;
                // The lists are assigned by reference, so this object and that end up sharing the
                // same list instances.
                this.GroupMembers = that.GroupMembers;
                this.Missions = that.Missions;
                this.Classes = that.Classes;
            }

            // The null check avoids a NullReferenceException when no handler is subscribed.
            if (this.GroupUpdated != null)
            {
                this.GroupUpdated(this, EventArgs.Empty);
            }

        }
   
    }
}
