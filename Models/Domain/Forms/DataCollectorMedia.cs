/*
 * Describes one captured media item: its file name, key, location, capture time, order, comments
 * and a metadata sync flag, all of which the copy constructor carries over. Suffix and
 * MediaReferenceID are derived from Filename.
 */
using System;

namespace MitaNex.Mobile.Models.Domain.Forms
{
    [Serializable]
    public class DataCollectorMedia
    {
        public DataCollectorMedia()
        {
            
        }

        public DataCollectorMedia(DataCollectorMedia dataCollectorMedia)
        {
            Filename = dataCollectorMedia.Filename;
            UniqueKey = dataCollectorMedia.UniqueKey;
            Latitude = dataCollectorMedia.Latitude;
            Longitude = dataCollectorMedia.Longitude;
            CreatedTimeStamp = dataCollectorMedia.CreatedTimeStamp;
            SortOrder = dataCollectorMedia.SortOrder;
            Comments = dataCollectorMedia.Comments;
            RequiresMetadataSync = dataCollectorMedia.RequiresMetadataSync;
        }

        public string Filename { get; set; }

        public string Suffix
        {
            get
            {
                // Split breaks on every dot and takes the second piece, so "abc.jpg" gives "jpg"
                // but "abc.v2.jpg" gives "v2". A null name or one with no dot gives null.
                return Filename?.Contains(".") == true
                    ? Filename.Split('.')[1]
                    : null;
            }
        }

        public string MediaReferenceID
        {
            get
            {
                // Takes the piece before the first dot, so "abc.jpg" gives "abc" and ".jpg" gives
                // an empty string.
                return Filename?.Contains(".") == true
                    ? Filename.Split('.')[0]
                    : null;
            }
        }
        public string UniqueKey { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public DateTime CreatedTimeStamp { get; set; }
        public int? SortOrder { get; set; }
        public string Comments { get; set; }
        public bool RequiresMetadataSync { get; set; }
    }
}
