/*
 * Picture field that keeps an ordered list of photo records, each a numeric id plus the
 * PictureSource it came from. Photos are added by id with the source given as an enum or as its
 * name. They are removed by id or by position, and the list is cleared on reset. The same list
 * drives both displays: a count sentence for submission and a run of Photo elements for the value.
 */
using System;
using System.Collections.Generic;

namespace ElreTro
{
    public class PhotoInfo
    {
        public long Id;
        
        public PictureElreTroField.PictureSource Source;

        public PhotoInfo(long id, PictureElreTroField.PictureSource source)
        {
            Id = id;
            Source = source;
        }

        public PhotoInfo(long id, String source)
        {
            Id = id;
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a PictureSource member.
            Source = (PictureElreTroField.PictureSource)Enum.Parse(typeof(PictureElreTroField.PictureSource), source);
        }
    }

	public class PictureElreTroField : ElreTroField
	{
        public enum PictureSource
        {
            [StringValue("other")]
            other,

            camera, 

            file,

            drawing
        }

        public bool bAllowPhotoPick { get; set; }

        protected List<PhotoInfo> PhotoInfos = new List<PhotoInfo>();

		public PictureElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired) 
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
            bAllowPhotoPick = true;
		}

		public String GetNewPhotoFileName()
		{
			// photo_YYYYMMDDHHmmss###.jpg
			String FileNameUnique = "photo_";
			// Local time as 14 digits, followed by the digits of a non-negative random int and
			// then ".jpg".
			FileNameUnique += String.Format("{0:yyyyMMddHHmmss}", DateTime.Now );
			FileNameUnique += String.Format("{0:0}", new Random().Next() );		//Make sure they are unique by appending a random number		
			FileNameUnique += ".jpg";

			return FileNameUnique;
		}
        
        public virtual void AddPhoto(long Id, PictureSource source)
        {
            PhotoInfos.Add (new PhotoInfo (Id, source));
        }

        public virtual void AddPhoto(long Id, String source)
        {
            PhotoInfos.Add(new PhotoInfo(Id, source));
        }

        /// <summary>
        /// Returns the position the first photo with this id had, or -1 if none matches. Example:
        /// ids [7, 9, 11] with Id 9 return 1 and leave [7, 11].
        /// </summary>
        public virtual int RemovePhoto(long Id)
        {
            int Index = 0;
            bool bFound = false;
            foreach (PhotoInfo entry in PhotoInfos) 
            {
                if( entry.Id == Id ) { bFound = true; break; }
                Index++;
            }
            if( !bFound ) Index = -1;

            if( Index >= 0 )
            {
                PhotoInfos.RemoveAt(Index);
            }
            return Index;
        }
        
        /// <summary>
        /// Index must be in range, or List.RemoveAt throws ArgumentOutOfRangeException; the same
        /// index is returned.
        /// </summary>
        public virtual int RemovePhotoAtIndex(int Index)
        {
            PhotoInfos.RemoveAt (Index);
            return Index;
        }

        public override void reset()
        {
            PhotoInfos.Clear();
            base.reset();
        }

        public virtual List<long> GetPhotoIds()
        {
            List<long> Ids = new List<long>();
            foreach (PhotoInfo entry in PhotoInfos)
            {
                Ids.Add(entry.Id);
            }

            return Ids;
        }

        public long GetPictureByIndex(int Index)
        {
            return PhotoInfos [Index].Id;
        }

        /// <summary>
        /// A count of 0 gives "No images.", 1 gives "1 image." and 3 gives "3 images.".
        /// </summary>
        public override String getSubmissionDisplay()
        {
            String Display;
            if( PhotoInfos.Count == 0 )
            {
                Display = "No images.";
            }
            else if( PhotoInfos.Count== 1 ) 
            {
                Display = "1 image.";
            }
            else
            {
                Display = PhotoInfos.Count.ToString();
                Display += " images.";
            }

            return Display;
        }

        /// <summary>
        /// Writes one element per photo with a 1-based order; a first photo with id 5 from the
        /// camera gives &lt;Photo recordId="5" order="1" source="camera"&gt;&lt;/Photo&gt;. With no
        /// photos the result is empty.
        /// </summary>
        public override String getValueDisplay()
        {
            String photoDisplay = "";

            int photoOrder = 0;
            foreach (PhotoInfo entry in PhotoInfos) 
            {
                photoDisplay += "<Photo recordId=\"";
                photoDisplay += entry.Id;
                photoDisplay += "\" order=\"";
                photoDisplay += (++photoOrder);
                photoDisplay += "\" source=\"";
                photoDisplay += entry.Source;
                photoDisplay += "\"></Photo>";
            }

            return photoDisplay;
        }
	}
}
