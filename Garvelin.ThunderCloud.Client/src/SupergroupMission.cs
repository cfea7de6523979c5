/*
 * Maps one mission element for XmlSerializer: scalar values are read from attributes and the
 * members from a nested users list; the class has no logic of its own.
 */
using Garvelin.IO;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Garvelin.ThunderCloud.Client
{
    public class SupergroupMission
    {
        [XmlAttribute("missionid")]
        public int Id { get; set; }

        /// <summary>
        /// The location, drawing and annotation group ids are strings, unlike the integer mission
        /// Id.
        /// </summary>
        [XmlAttribute("locationid")]
        public string LocationGroupId { get; set; }
        [XmlAttribute("drawingid")]
        public string DrawingGroupId { get; set; }
        [XmlAttribute("annotationid")]
        public string AnnotationGroupId { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlArray("users")]
        [XmlArrayItem("user")]
        public List<GroupMember> GroupMembers { get; set; }
        /// <summary>
        /// The default class is carried both by name and by numeric id.
        /// </summary>
        [XmlAttribute("defaultclass")]
        public string DefaultClass { get; set; }
        [XmlAttribute("defaultclassid")]
        public int DefaultClassId { get; set; }
    }

    

}
