using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading.Tasks;

using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
	/// <summary>
	/// Photo field for a form. The stored value is a list of Photo XML elements that refer to
	/// PhotoStore records, and each photo is shown in a PhotoControl.
	/// </summary>
	public class WinRTPhotoElreTroField : PictureElreTroField, WinRTElreTroField
	{
		protected UserControls.PhotoControl m_Layout;

		public WinRTPhotoElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired)
			: base(iTemplateId, iId, sPrompt, isRequired)
		{
			// Set flag for XML formatting for JSON
			setXmlFormattedValue(true);
		}

		/// <summary>
		/// Unhooks the control's change event so the control no longer calls back into this field.
		/// </summary>
		~WinRTPhotoElreTroField()
		{
			if (m_Layout != null)
				m_Layout.FieldChanged -= FieldChanged;
		}

        public override int RemovePhoto(long Id)
        {
            // The field's list is updated first, and its index is then used to remove the same
            // slot from the control, so the two lists must stay in the same order.
            int iIndex = base.RemovePhoto(Id);
			m_Layout.RemovePhotoAt(iIndex);
			return iIndex;
        }

		public override void enterField()
		{
			base.enterField();
		}

		public override void exitField()
		{
			base.exitField();
		}

		// Perform the necessary work to synchronize the photo from the review to this field
		public void HandlePhotoReview(Activity activity)
		{
			// Only a photo review is handled, and other activities are ignored.
			if (activity == null || !(activity is PhotoReviewActivity))
				return;

			PhotoReviewActivity review = (PhotoReviewActivity)activity;
			if (review.bDeleteImage)
			{
				// The photo is removed from the field and control before its PhotoStore record is
				// removed.
				RemovePhoto(review.PhotoStoreId);
				PhotoStore pstore = new PhotoStore();
				pstore.RemovePhoto(review.PhotoStoreId);
			}
		}

		// Resize the input file given as a fraction (1 equals the original image size) to the NewFile
		private async Task ResizeImageFileToFile(StorageFile InputFile, StorageFile NewFile)
		{
	    	int iNewWidth = 0;
    		int iNewHeight = 0;
    		double dScale = 1;

            // Avoid image scaling on small images by checking the size of the file first
            BasicProperties fileProperties = await InputFile.GetBasicPropertiesAsync();
            // For example, a 2 MB file gives dScale = 524288 / 2097152 = 0.25. Because dScale is a
            // fraction of the area, each side is scaled by its square root, so 4000x3000 becomes
            // 2000x1500.
            ulong origSize = fileProperties.Size;
			// If the image is bigger than 0.5 megabytes, try to scale it down to 0.5 megabytes.
			if (origSize > (512 * 1024))
				dScale = 512 * 1024 / (double)origSize;

			// If the format is this size or smaller, don't try to process it as it will simply be the same file
			if (!(dScale < 1))
			{
				await FileUtils.CopyFileContents(InputFile, NewFile);
				return;
			}

			// Set when the original bytes should be written unchanged instead of the resized
			// image.
			bool bCopyOnly = false;

    		// Read the original file
    		try
    		{
	    		using (IRandomAccessStream inputStream = await InputFile.OpenAsync(FileAccessMode.Read))
        		{
	        		// This image is used only to read the pixel dimensions.
	        		BitmapImage inputImage = new BitmapImage();

    		    	// Load the selected image from the stream
					inputImage.SetSource(inputStream);
					
					iNewWidth = inputImage.PixelWidth;
					iNewHeight = inputImage.PixelHeight;

					// If we have a scale factor, calculate the requested width and size of the image
					if (dScale != 1)
					{
						iNewWidth = (int)(iNewWidth * Math.Sqrt(dScale));
						iNewHeight = (int)(iNewHeight * Math.Sqrt(dScale));
					}
				
					// Create our decoder
					BitmapDecoder decoder = await BitmapDecoder.CreateAsync(inputStream);

		    		// Set the transform "scale" to make the system resize the image.
					BitmapTransform transform = new BitmapTransform()
					{
					    ScaledWidth = (uint)iNewWidth,
					    ScaledHeight = (uint)iNewHeight
					};
					
	        		PixelDataProvider pixelProvider = await decoder.GetPixelDataAsync(BitmapPixelFormat.Rgba8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.RespectExifOrientation, ColorManagementMode.DoNotColorManage);
	
					// write the new file
					using (IRandomAccessStream resizedStream = await NewFile.OpenAsync(FileAccessMode.ReadWrite))
		    		{
		        		BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, resizedStream);

				    	encoder.SetPixelData(BitmapPixelFormat.Rgba8, BitmapAlphaMode.Premultiplied, (uint)iNewWidth, (uint)iNewHeight, 96.0, 96.0, pixelProvider.DetachPixelData());

						await encoder.FlushAsync();
				 	}
				}

				// Verify that the file resized was actually smaller
				BasicProperties resizedProperties = await NewFile.GetBasicPropertiesAsync();

		    	// JPEG re-encoding can come out larger than the source, so in that case the
		    	// original is kept.
		    	if (resizedProperties.Size > origSize)
		    		bCopyOnly = true;
	        }
	        catch (Exception ex)
	        {
				// If we have a problem try just copying
	        	App.application.AppendDebugStatus(ex.ToString());
	        	// Any decode or encode failure falls back to a plain copy, so NewFile always gets
	        	// some image content.
	        	bCopyOnly = true;
	        }

			if (bCopyOnly)
			{
				// Arriving here is OK; means that the resize was ended or resulted n bigger image, so simply copy
				await FileUtils.CopyFileContents(InputFile, NewFile);
			}
		}


		// Do what is necessary to process a captured photo
		// (either to save it or just to tell the world that it exists)
	    public async Task<StorageFile> ProcessCapturedPhoto(StorageFile TemporaryFile, PictureSource Source)
        {
			// A null file creates nothing and returns null.
			if (TemporaryFile != null)
			{
				StorageFile photoFile = null;

				try
				{
	    			// Determine the new file name
	    			string sFileName = GetNewPhotoFileName();
		    		// The new name must not already exist in local storage. If creation throws,
		    		// the outer catch logs it and null is returned.
		    		photoFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(sFileName);

                    if (photoFile != null)
                    {
                        bool exception_copying = false;

                        try
                        {
                            long photoId;

                            // Do the resizing
                            await ResizeImageFileToFile(TemporaryFile, photoFile);

                            PhotoStore pstore = new PhotoStore();

                            // The file is registered in the store first, so the field only ever
                            // refers to an existing record.
                            photoId = pstore.AddPhoto(sFileName);

                            AddPhoto(photoId, Source);

                            FieldChanged();
                        }
                        catch (Exception ex)
                        {
                            App.application.AppendDebugStatus(ex.ToString());
                            exception_copying = true;
                        }

                        // If resizing or registering failed, the half-written file is deleted.
                        // Null is returned only if that deletion succeeds.
                        if (exception_copying)
                        {
                            try
                            {
                                await photoFile.DeleteAsync();
                                photoFile = null;
                            }
                            catch (Exception ex)
                            {
                                App.application.AppendDebugStatus(ex.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.application.AppendDebugStatus(ex.ToString());
                }

                return photoFile;
            }
            else
                return null;
        }

		protected void PickPhoto(object sender, Windows.UI.Xaml.RoutedEventArgs e)
		{
		}

		public override void setValueToDefault()
		{
			// Defaults are applied only once the control exists, and getView calls this right
			// after creating it.
			if (m_Layout == null)
				return;

			base.setValueToDefault();
		}

		public override void reset()
		{
			base.reset();
			// Only the control's parent link is removed. m_Layout is kept, so getView returns the
			// same control again.
			detachFromVisualParent();
		}

		public override void Clear()
		{
			base.Clear();
			detachFromVisualParent();
		}

		public void detachFromVisualParent()
        {
			if (m_Layout == null)
				return;

            // Parent can be null here, so VisualParent is used instead. Only Panel parents are
            // detached.
            object parent = m_Layout.Parent;
			if (parent == null)
				parent = VisualParent;

			if (parent is Panel)
            {
				Panel panel = (Panel)parent;

                // Remove the view from the parent
                panel.Children.Remove(m_Layout);
            }
        }

		public virtual FrameworkElement getView(bool bFillColumn)
		{
            if (m_Layout != null)
				return m_Layout;

			// The control is built once and reused until exitForm drops it.
			m_Layout = new UserControls.PhotoControl();

			m_Layout.SetFieldInformation(this, false, bAllowPhotoPick);
            m_Layout.Prompt = m_sPrompt;
           	m_Layout.Required = isRequired();
			m_Layout.FieldChanged += FieldChanged;
			setValueToDefault();

			return m_Layout;
		}

		public override void setValue(string sValue, bool bValueFromUI)
		{
			base.setValue(sValue, bValueFromUI);

			if (m_Layout == null)
				return;

			// Based on the raw value, so an empty string marks the field as not done.
			m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);

			// The new value replaces the existing photos rather than adding to them.
			m_Layout.Clear();
			PhotoInfos.Clear();

			// Parse the string, load the images (if we can) into the field
			// This is a bit cumbersome as we just seem to have an XML strig "list" w/o a root element
			string sXmlString = "<wrapper>" + sValue + "</wrapper>";
			XDocument document = null;
			try 
			{
				document = XDocument.Parse(sXmlString);
			}
			catch (Exception ex)
			{
        		App.application.AppendDebugStatus(ex.ToString());
        		// Wrap in an Exception because this should never happen if we encode correctly
        		throw new Exception("Error parsing photo XML: " + ex.Message);
			}
            PhotoStore pstore = new PhotoStore();

            List<XElement> nodes = document.Descendants().Where(Descendant => Descendant.Name == "Photo").ToList();
			foreach (XElement node in nodes)
			{
				string sSource = (string)node.Attribute("source");
				// A missing recordId becomes -1 and that photo is skipped. Records without a
				// stored file name are skipped as well.
				long recordid = (long?)node.Attribute("recordId") ?? -1;
				
				if (recordid >= 0)
				{
        			string sFile = pstore.GetFileName(recordid);
        			if (sFile != null)
        			{
						IAsyncOperation<StorageFile> fileTask = null;

        				try
        				{
				            fileTask = ApplicationData.Current.LocalFolder.GetFileAsync(sFile);

				            fileTask.AsTask().Wait();
				        }
				        catch (Exception)
				        {
							// A stored file that is gone is left out with its record, so the field
							// and the control stay in step and the other photos still load.
							fileTask = null;
				        }
				        finally
				        {
							if (fileTask != null)
							{
								AddPhoto(recordid, sSource);
								if (m_Layout != null)
									m_Layout.AddImageToList(fileTask.GetResults());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Form teardown
		/// </summary>
		public override void exitForm()
		{
			base.exitForm();
			// Loose the pointer to form UIView
			m_Layout = null;
		}

		/// <summary>
		/// Perform any form launch work, if needed
		/// </summary>
		public override void launchForm()
		{
			base.launchForm();
		}

        /// <summary>
        /// Restore any persisted state.
        /// </summary>
        /// <param name="savedInstanceState"></param>
        public void restoreState(Bundle savedInstanceState)
        {
            // Nothing to do
        }

        /// <summary>
        /// Save any persistent state.
        /// </summary>
        /// <param name="outState"></param>
        public void saveState(Bundle outState)
        {
            // Nothing to do
        }

		public override void initialize()
		{
		}

		public override string getSubmissionDisplay()
		{
			string s;

			// Gives counts such as "No photos", "1 photo" or "3 photos".
			if (PhotoInfos.Count == 0)
				s = "No photos";
			else if (PhotoInfos.Count == 1)
				s = "1 photo";
			else
			{
				s = PhotoInfos.Count.ToString();
				s += " photos";
			}

			return s;
		}
	}
}
