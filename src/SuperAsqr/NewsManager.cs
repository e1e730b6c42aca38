/*
 * Maintains a locally cached set of promotion items described by an XML file, the images they
 * reference and a news-changed flag. Start checks the age of the cached Ads.xml against
 * UpdateIntervalInHours and, if it is stale or missing, runs PerformUpdate on a new thread, which
 * downloads the XML from AdDataURL, fetches each missing item file and news image one at a time,
 * and saves the XML last. LoadLocalData reads Ads.xml, skips items whose AppId equals this app's,
 * builds News, counts the ads and compares item ids with the stored MaxNewsId to set HasNewNews.
 * GetAdSprite and GetImageFileSprite turn stored image files into sprites; AppId and AdDataURL
 * must be set before these run.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using Cocos2D;
using System.Net;
using System.Threading;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;

namespace SuperAsqr
{
	public class NewsItem
	{
		public string DownloadURL { get; set; }
		public string ImageFile { get; set; }

		public NewsItem(string downloadURL, string imageFile)
		{
			this.DownloadURL = downloadURL;
			this.ImageFile = imageFile;
		}

		public NewsItem()
		{
		}
	}

	public class NewsManager
	{
		/// <summary>
		/// Only LoadLocalData changes this, so Start uses 96 hours until local data has been
		/// loaded.
		/// </summary>
		private static int UpdateIntervalInHours = 96;
		private static XDocument MyAdsXml = null;
		/// <summary>
		/// Number of items from other apps found by LoadLocalData; GetAdSprite picks among exactly
		/// these.
		/// </summary>
		private static int MyAdCount = 0;
		public static string AdDataURL { get; set; }
		public static string AppId { get; set; }

		/// <summary>
		/// Written by download callbacks and polled by the update thread; volatile makes each loop
		/// pass reread the current value.
		/// </summary>
		private static volatile NewsDownloadState DownloadState = NewsDownloadState.None;

		public static bool IsUpdating { get; set; }

		public static bool HasNewNews { get; set; }
		public static List<NewsItem> News { get; set; }

		public static void LoadLocalData()
		{
			News = new List<NewsItem>();
			HasNewNews = false;
			MyAdCount = 0;

			IsolatedStorageFile MyIsolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();

			if (MyIsolatedStorageFile.FileExists("Ads.xml"))
			{
				using (IsolatedStorageFileStream MyStream = MyIsolatedStorageFile.OpenFile("Ads.xml", FileMode.Open))
				{
					MyAdsXml = XDocument.Load(MyStream);

					foreach (var MyItem in MyAdsXml.Descendants("Items"))
					{
						if (MyItem.Attribute("UpdateInterval") != null)
						{
							// If several Items elements exist, the last one processed sets the
							// interval.
							UpdateIntervalInHours = Convert.ToInt32(MyItem.Attribute("UpdateInterval").Value);
						}
						else
						{
							UpdateIntervalInHours = 96;
						}
					}

					CCUserDefault MyUserDefault = CCUserDefault.SharedUserDefault;
					int MyCurrentMaxNewsId = 0;

					// A missing key reads as 0, so every item with a positive Id counts as new on
					// first load.
					if (MyUserDefault.GetIntegerForKey("MaxNewsId", 0) > 0)
					{
						MyCurrentMaxNewsId = MyUserDefault.GetIntegerForKey("MaxNewsId");
					}

					foreach (var MyItem in MyAdsXml.Descendants("Item"))
					{
						// Each Item must carry AppId and Id attributes, and NewsFile whenever
						// DownloadURL is present, or this loop throws.
						if (MyItem.Attribute("AppId").Value != AppId)
						{
							MyAdCount++;

							if (MyItem.Attribute("DownloadURL") != null)
							{
								News.Add(new NewsItem(MyItem.Attribute("DownloadURL").Value, MyItem.Attribute("NewsFile").Value));
							}

							int MyNewsId = Convert.ToInt32(MyItem.Attribute("Id").Value);

							// Tracks the highest id seen and stores it at once. Example: stored 5,
							// items 3, 7, 6 sets HasNewNews and stores 7.
							if (MyNewsId > MyCurrentMaxNewsId)
							{
								HasNewNews = true;
								MyCurrentMaxNewsId = MyNewsId;
								MyUserDefault.SetIntegerForKey("MaxNewsId", MyCurrentMaxNewsId);
								MyUserDefault.Flush();
							}
						}
					}
				}
			}
		}

		public static void Start()
		{
			if (IsUpdating)
				return;

			bool MyUpdateNeeded = false;
			IsolatedStorageFile MyIsolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();

			if (MyIsolatedStorageFile.FileExists("Ads.xml"))
			{
				DateTimeOffset MyLastWriteTime = MyIsolatedStorageFile.GetLastWriteTime("Ads.xml");

				// Example: with Ads.xml written 100 hours ago and an interval of 96, an update
				// starts.
				if ((DateTime.Now.Subtract(MyLastWriteTime.DateTime)).TotalHours > UpdateIntervalInHours)
				{
					MyUpdateNeeded = true;
				}
			}

			else
			{
				MyUpdateNeeded = true;
			}

			if (MyUpdateNeeded)
			{
				new Thread(PerformUpdate).Start();
			}
		}

		public static void PerformUpdate()
		{
			// The flag is set on the new thread, and every exit path below clears it again.
			NewsManager.IsUpdating = true;
			WebClient MyWebClient = new WebClient();
			IsolatedStorageFile MyIsolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();

			MyWebClient.OpenReadCompleted += (object sender, OpenReadCompletedEventArgs e) =>
			{
				// On a failed XML download nothing is saved, so the old Ads.xml keeps its age and
				// the next Start tries again.
				if (e.Error != null)
				{
					NewsManager.IsUpdating = false;
					MyIsolatedStorageFile.Dispose();
					return;
				}

				using (Stream MyStream = e.Result)
				{
					XDocument MyDocument = XDocument.Load(MyStream);

					foreach (var MyElement in MyDocument.Descendants("Item"))
					{
						// Items for this app are skipped, matching the filtering in LoadLocalData
						// and GetAdSprite.
						if (AppId != MyElement.Attribute("AppId").Value)
						{
							/* only download if the file doesn't exist yet */
							if (!MyIsolatedStorageFile.FileExists(MyElement.Attribute("File").Value))
							{
								WebClient MyFileClient = new WebClient();

								MyFileClient.OpenReadCompleted += (fileSender, fileArgs) =>
								{
									if (fileArgs.Error != null)
									{
										NewsManager.DownloadState = NewsDownloadState.DownloadError;
										return;
									}

									Stream MyIsolatedStream = MyIsolatedStorageFile.OpenFile(MyElement.Attribute("File").Value, FileMode.Create);
									byte[] MyBuffer = new byte[fileArgs.Result.Length];
									fileArgs.Result.Read(MyBuffer, 0, (int)fileArgs.Result.Length);

									MyIsolatedStream.Write(MyBuffer, 0, MyBuffer.Length);
									MyIsolatedStream.Flush();
									MyIsolatedStream.Close();
									MyIsolatedStream.Dispose();

									NewsManager.DownloadState = NewsDownloadState.Downloaded;
								};

								// Reset to None before starting; the loop below spins until the
								// callback sets Downloaded or DownloadError, so files are fetched
								// one after another.
								NewsManager.DownloadState = NewsDownloadState.None;

								MyFileClient.OpenReadAsync(new Uri(MyElement.Attribute("URL").Value));

								do // wait for download to finish ( synchronous mode )
								{
								} while (NewsManager.DownloadState == NewsDownloadState.None);

								// Any failed file ends the whole update before Ads.xml is written,
								// leaving the cache stale so a later Start retries.
								if (DownloadState == NewsDownloadState.DownloadError)
								{
									NewsManager.IsUpdating = false;
									MyIsolatedStorageFile.Dispose();
									return;
								}

							}

							/* only download if a news image is given and its file doesn't exist yet */
							if (MyElement.Attribute("NewsImage") != null && !MyIsolatedStorageFile.FileExists(MyElement.Attribute("NewsFile").Value))
							{
								WebClient MyImageClient = new WebClient();

								MyImageClient.OpenReadCompleted += (imageSender, imageArgs) =>
								{
									if (imageArgs.Error != null)
									{
										NewsManager.DownloadState = NewsDownloadState.DownloadError;
										return;
									}

									Stream MyIsolatedStream = MyIsolatedStorageFile.OpenFile(MyElement.Attribute("NewsFile").Value, FileMode.Create);
									byte[] MyBuffer = new byte[imageArgs.Result.Length];
									imageArgs.Result.Read(MyBuffer, 0, (int)imageArgs.Result.Length);

									MyIsolatedStream.Write(MyBuffer, 0, MyBuffer.Length);
									MyIsolatedStream.Flush();
									MyIsolatedStream.Close();
									MyIsolatedStream.Dispose();

									NewsManager.DownloadState = NewsDownloadState.Downloaded;
								};

								NewsManager.DownloadState = NewsDownloadState.None;

								MyImageClient.OpenReadAsync(new Uri(MyElement.Attribute("NewsImage").Value));

								do // wait for download to finish ( synchronous mode )
								{
								} while (NewsManager.DownloadState == NewsDownloadState.None);

								if (DownloadState == NewsDownloadState.DownloadError)
								{
									NewsManager.IsUpdating = false;
									MyIsolatedStorageFile.Dispose();
									return;
								}

							}
						}
					}

					// Ads.xml is written only after every needed file downloaded, so its write
					// time marks a finished update for Start's age check.
					IsolatedStorageFileStream MyFileStream = MyIsolatedStorageFile.OpenFile("Ads.xml", FileMode.Create);
					MyDocument.Save(MyFileStream);
					MyFileStream.Flush();
					MyFileStream.Close();
					MyFileStream.Dispose();
					NewsManager.IsUpdating = false;
					MyIsolatedStorageFile.Dispose();
				}
			};

			MyWebClient.OpenReadAsync(new Uri(AdDataURL));
		}

		public static CCSprite GetAdSprite()
		{
			if (MyAdsXml != null && MyAdCount > 0)
			{
				Random MyRandom = new Random();
				// Reduces 0 to 99 by repeated subtraction, which equals a remainder. Example: 37
				// with 5 ads gives 2; with more than 100 ads only the first 100 can be picked.
				int MyAdIndex = MyRandom.Next(100);

				while (MyAdIndex >= MyAdCount)
				{
					MyAdIndex -= MyAdCount;
				}

				// Counts down only on items from other apps, so the chosen index refers to the
				// same numbering LoadLocalData used to count them.
				foreach (var MyElement in MyAdsXml.Descendants("Item"))
				{
					if (MyAdIndex == 0 && MyElement.Attribute("AppId").Value != NewsManager.AppId)
					{
						IsolatedStorageFileStream MyFile = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(MyElement.Attribute("File").Value, FileMode.Open);
						Texture2D MyTexture = Texture2D.FromStream(CCDrawManager.GraphicsDevice, MyFile);
						MyFile.Close();
						CCTexture2D MySpriteTexture = new CCTexture2D();
						MySpriteTexture.InitWithTexture(MyTexture);
						return new CCSprite(MySpriteTexture);
					}
					else
					{
						if (MyElement.Attribute("AppId").Value != AppId)
						{
							MyAdIndex--;
						}
					}
				}
			}

			// Null when no XML was loaded, when no other-app items exist, or when the walk ends
			// without reaching index 0.
			return null;
		}

		public static CCSprite GetImageFileSprite(string imageFile)
		{
			// The file must already exist in isolated storage; FileMode.Open does not create it.
			IsolatedStorageFileStream MyFile = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(imageFile, FileMode.Open);
			Texture2D MyTexture = Texture2D.FromStream(CCDrawManager.GraphicsDevice, MyFile);
			MyFile.Close();
			CCTexture2D MySpriteTexture = new CCTexture2D();
			MySpriteTexture.InitWithTexture(MyTexture);
			return new CCSprite(MySpriteTexture);
		}
	}
}
