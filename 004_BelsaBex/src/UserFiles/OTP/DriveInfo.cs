/*
 * Describes one drive type for XML: a name attribute, its ratings and its images. Each DeviceImage
 * holds a path or Base64 text and is keyed either by IP rating and size or by a custom identifier.
 * The two static GetImage overloads pick one image from such a list, and each has its own
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    [DebuggerDisplay("{DriveTypeName}")]
    public class DriveInfo
    {
        [XmlAttribute]
        public string DriveTypeName { get; set; } = string.Empty;
        public List<Rating> DriveRatingInformation { get; set; } = new List<Rating>();

        public List<DeviceImage> Images { get; set; } = new List<DeviceImage>();
    }

    [Serializable]
    public class DeviceImage
    {
        /// <summary>
        /// Path to an image file that displays this drive
        /// </summary>
        [XmlElement, DefaultValue("")]
        public string Path { get; set; } = string.Empty;
        [XmlElement, DefaultValue("")]
        public string Base64 { get; set; } = "";
        [XmlAttribute]
        public int IpRating { get; set; }
        [XmlAttribute]
        public int Size { get; set; }
        [XmlAttribute, DefaultValue("")]
        public string CustomIdentifier { get; set; } = "";

        public static DeviceImage GetImage(List<DeviceImage> images,int ipRating, int size)
        {
            var result = images.FirstOrDefault(image => image.IpRating == ipRating && image.Size == size);
            // With no exact match, this falls back to the entry whose IpRating and Size are both
            // -1. For example, asking for (55, 4) returns that entry, or null if the list has
            // none.
            if (result == null)
                result = images.FirstOrDefault(image => image.IpRating == -1 && image.Size == -1);
            return result;
        }

        public static DeviceImage GetImage(List<DeviceImage> images,string customIdentifier)
        {
            // An unmatched identifier falls back to the first image in the list; an empty list
            // yields null.
            return images.FirstOrDefault(image => image.CustomIdentifier == customIdentifier) ?? images.FirstOrDefault();
        }
    }
}
