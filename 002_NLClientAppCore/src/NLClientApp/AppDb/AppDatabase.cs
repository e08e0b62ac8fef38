/*
 * Persists apps, tags, app-tag links and per-user comments in a LiteDB file, in the collections
 * "apps", "tags", "apptag" and "comments". Every method opens its own LiteDatabase and disposes it
 * on return, and the iterator methods keep it open until enumeration ends or the enumerator is
 * disposed. AppVM2AdApp turns client view models into AdApp records, and IsAppVMEqualToAdApp
 * matches view models to stored records; both rely on GetPathFragment. Tags are tied to apps by
 * AdAppTagPair rows that hold both ids, so the delete methods remove those rows before the record
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using System.IO;
using System.Collections.ObjectModel;
using NLClientApp.Core.ViewModels;
using NetLimiter.Service;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace NLClientApp.AppDb
{
    public class AppDatabase
    {
        /// <summary>
        /// Database file used only by AddOrUpdateApp; the static methods each take their own path.
        /// </summary>
        private string _path;

        /// <summary>
        /// An Id above zero is taken to mean the app is already stored, so it is updated in place;
        /// any other Id inserts a new record. The result of Update is not checked, so an Id with no
        /// stored record changes nothing.
        /// </summary>
        public void AddOrUpdateApp(AdApp app)
        {
            using (var db = new LiteDatabase(this._path))
            {
                var col = db.GetCollection<AdApp>("apps");
                if (app.Id > 0)
                    col.Update(app);
                else col.Insert(app);
            }
        }

        public AppDatabase(string path) => _path = path;

        #region Static Methods

        /// <summary>
        /// Returns the name of the folder that directly contains the file. For example,
        /// "C:\Tools\App\app.exe" splits into four parts and yields "App", while "C:\app.exe"
        /// splits into two parts and yields null. For store apps, the fragment is taken from the
        /// path after PathHelper.ReplaceVersionWithAsterisk has rewritten it.
        /// </summary>
        public static string GetPathFragment(AppVM app)
        {

            string path = app.FilePath;

            if (app.IsStoreApp)
                path = PathHelper.ReplaceVersionWithAsterisk(path);

            var split = path.Split(Path.DirectorySeparatorChar);
            if (split.Length <= 2)
                return null;

            return split[split.Length - 2];
        }

        /// <summary>
        /// Checks run in order and stop at the first mismatch: file name, record type, path
        /// fragment, name for services, and finally the trust flag. The type is checked only for
        /// service and store view models, so other view models are matched on the remaining fields
        /// alone.
        /// </summary>
        public static bool IsAppVMEqualToAdApp(AppVM app, AdApp at)
        {
            //filename
            if (at.FileName != app.FileName)
                return false;

            //type
            if (app.IsService && (at.Type != AdApp.AppType.Service))
                return false;

            if (app.IsStoreApp)
            {
                //sid
                if (at.Type != AdApp.AppType.Store || app.SidAsString != at.SID)
                    return false;
            }
            
            //pathfragment
            if (at.PathFragment != GetPathFragment(app))
                return false;

            // Services must also match by name, so two services in the same file and folder map to
            // different records.
            if(app.IsService && app.Name != at.Name)
                return false;

            // Records that differ only in IsTrusted count as different apps.
            return app.IsTrusted == at.IsTrusted;
        }

        /// <summary>
        /// Builds an AdApp and its tag list from a view model without touching the database; ids
        /// are left at their defaults for whichever method stores them.
        /// </summary>
        public static AdAppTags AppVM2AdApp(AppVM app)
        {
            var filePath = app.FilePath;

            var type = AdApp.AppType.Normal;
            string name = null;

            // The service check comes first, so a view model flagged as both a service and a store
            // app is stored as a service.
            if (app.IsService)
            {
                type = AdApp.AppType.Service;
                name = ((SvcAppVM)app).Name;
            }
            else if (app.IsStoreApp)
            {
                type = AdApp.AppType.Store;
                name = ((StoreAppVM)app).Name;
            }

            // Name is set only for services and store apps, and SID only for store apps; other
            // apps keep null in both.
            var ap = new AdApp
            {
                FileName = app.FileName,
                Name = name,
                SID = app.IsStoreApp ? app.SidAsString : null,
                PathFragment = GetPathFragment(app),
                IssuedToSubject = app.AuthCodeInfoIssuedToSubject,
                IsTrusted = app.IsTrusted,
                Type = type
            };

            var list = new List<AdTag>();

            if (app.Tags != null)
            {
                foreach (var tag in app.Tags)
                {
                    // Each tag string fills both Name and Description, and the Id stays 0, so the
                    // storing methods look the tag up by name.
                    list.Add(new AdTag { Name = tag, Description = tag });
                }
            }

            return new AdAppTags { App = ap, Tags = list };
        }

        /// <summary>
        /// Links tags to an already stored app through app.Id. A tag with Id 0 is looked up by name
        /// and reused if found; otherwise it is inserted, which requires a nonzero UserId and
        /// throws if it is missing. A tag with a nonzero Id is linked without a lookup. A link row
        /// is inserted for every tag, even when the same pair is already stored.
        /// </summary>
        public static void AddAppTags(string pathToDb, AdApp app, List<AdTag> tags)
        {
            using (var client = new LiteDatabase(pathToDb))
            {
                var colTags = client.GetCollection<AdTag>("tags");
                var colAppTag = client.GetCollection<AdAppTagPair>("apptag");

                foreach(var t in tags)
                {
                    int tagId = 0;
                    if(t.Id == 0)
                    {
                        var existing = colTags.FindOne(x => x.Name == t.Name);
                        if(existing != null)
                        {
                            tagId = existing.Id;
                        } else
                        {
                            if(t.UserId == 0)
                                throw new Exception("AddAppTags: tag.UserId == 0");

                            tagId = (int)colTags.Insert(t);
                            // EnsureIndex has no effect once the Name index exists, so calling it
                            // after each insert keeps name lookups indexed.
                            colTags.EnsureIndex(x => x.Name);
                        }
                    } else
                    {
                        tagId = t.Id;
                    }
                    
                    colAppTag.Insert(new AdAppTagPair { AppId = app.Id, TagId = tagId });
                }
            }
        }

        /// <summary>
        /// Lazily yields each stored tag, paired with its linked apps, or with null instead of a
        /// list when getApps is false.
        /// </summary>
        public static IEnumerable<Tuple<AdTag, List<AdApp>>> GetAllTags(string pathToDb, bool getApps = false)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var tagsCol = db.GetCollection<AdTag>("tags");
                var apptagPairsCol = db.GetCollection<AdAppTagPair>("apptag");
                var appsCol = db.GetCollection<AdApp>("apps");

                foreach (var tag in tagsCol.FindAll())
                {
                    var rv = new Tuple<AdTag, List<AdApp>>(tag, getApps ? new List<AdApp>() : null);

                    if (getApps)
                    {
                        foreach (var atPair in apptagPairsCol.Find(x => x.TagId == tag.Id))
                        {
                            var at = appsCol.FindOne(x => x.Id == atPair.AppId);
                            // Links that point to an app that no longer exists are skipped.
                            if (at != null)
                                rv.Item2.Add(at);
                                
                        }
                    }
                    

                    yield return rv;
                }
            }
        }

        /// <summary>
        /// Lazily yields the app's linked tags; links whose tag id is not found are skipped, so no
        /// null entries appear.
        /// </summary>
        public static IEnumerable<AdTag> GetTagListForApp(string pathToDb, AdApp app)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var tagsCol = db.GetCollection<AdTag>("tags");
                var apptagPairsCol = db.GetCollection<AdAppTagPair>("apptag");

                foreach(var adatpair in apptagPairsCol.Find(x => x.AppId == app.Id))
                {
                    var at = tagsCol.FindById(adatpair.TagId);
                    if (at != null)
                        yield return at;
                }
            }
        }

        public static List<AdAppComment> GetCommentListForApp(string pathToDb, AdApp app)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var commentsCol = db.GetCollection<AdAppComment>("comments");

                var comments = commentsCol.Find(x => x.AppId == app.Id);
                if(comments == null)
                    return new List<AdAppComment>();

                // ToList reads the results while the database is still open, because Find returns
                // a lazily evaluated sequence.
                return comments.ToList();
            }
        }

        /// <summary>
        /// Reads every app, with its linked tags, into memory. It returns null rather than an empty
        /// list when no apps are stored.
        /// </summary>
        public static List<AdAppTags> Load(string pathToDb)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var appsCol = db.GetCollection<AdApp>("apps");

                int appCount = appsCol.Count();

                if (appCount == 0) return null;

                var rv = new List<AdAppTags>();

                var tagsCol = db.GetCollection<AdTag>("tags");
                var apptagPairsCol = db.GetCollection<AdAppTagPair>("apptag");

                foreach (var app in appsCol.FindAll())
                {
                    var appTag = new AdAppTags();
                    appTag.App = app;
                    appTag.Tags = new List<AdTag>();

                    var apptagPairsList = apptagPairsCol.Query().Where(x => x.AppId == app.Id).ToList();
                    foreach (var adApptag in apptagPairsList)
                    {
                        // A link whose tag id is missing adds a null entry here, unlike
                        // GetTagListForApp, which skips it.
                        var tag = tagsCol.FindById(adApptag.TagId);
                        appTag.Tags.Add(tag);
                    }

                    rv.Add(appTag);
                }
                return rv;
            }
        }

        /// <summary>
        /// Stores ac as the comment of its app and user. When a comment for that pair already
        /// exists, ac takes over its Id so Upsert replaces it; otherwise Upsert inserts ac as new.
        /// The caller's object has its Id overwritten.
        /// </summary>
        public static void UpdateCommentInDb(string pathToDb, AdAppComment ac)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var colComments = db.GetCollection<AdAppComment>("comments");

                var existing = colComments.FindOne(x => x.AppId == ac.AppId && x.UserId == ac.UserId);
                if (existing != null)
                    ac.Id = existing.Id;

                colComments.Upsert(ac);
                colComments.EnsureIndex(x => x.Id);
                colComments.EnsureIndex(x => x.AppId);
            }
        }

        /// <summary>
        /// Replaces the stored app that has the same Id; if there is none, nothing is written.
        /// </summary>
        public static void UpdateAppDataInDb(string pathToDb, AdApp ap)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var colApps = db.GetCollection<AdApp>("apps");
                colApps.Update(ap);
            }
        }

        /// <summary>
        /// Works like UpdateAppDataInDb, but for a tag matched by Id.
        /// </summary>
        public static void UpdateTagDataInDb(string pathToDb, AdTag tag)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var colTags = db.GetCollection<AdTag>("tags");

                colTags.Update(tag);
            }
        }

        /// <summary>
        /// Stores an app and its tags, reusing records where possible. Among stored apps with the
        /// same file name, the last one IsAppEqual accepts supplies the id; if none matches, at.App
        /// is inserted. Each tag is matched by name and inserted with the app's UserId only when
        /// new. A link is added only if that pair is missing, so repeating the call adds no
        /// duplicates. For example, with "a" stored as Id 3 and "b" new, only "b" is inserted, then
        /// 3 and the new id of "b" are linked.
        /// </summary>
        public static void AddAppToDb(string pathToDb, AdAppTags at)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var colApp = db.GetCollection<AdApp>("apps");
                var colTags = db.GetCollection<AdTag>("tags");
                var colAppTag = db.GetCollection<AdAppTagPair>("apptag");


                int appId = 0;
                foreach (var ac in colApp.Find(x => x.FileName == at.App.FileName))
                {
                    if (at.App.IsAppEqual(ac))
                    {
                        appId = ac.Id;
                    }
                }

                if (appId == 0)
                {
                    appId = (int)colApp.Insert(at.App);
                }

                foreach (var tag in at.Tags)
                {
                    var existingTag = colTags.FindOne(x => x.Name == tag.Name);
                    int tagId = 0;

                    if (existingTag == null)
                    {
                        tag.UserId = at.App.UserId;
                        tagId = (int)colTags.Insert(tag);
                        colTags.EnsureIndex(x => x.Name);
                    }
                    else
                    {
                        tagId = existingTag.Id;
                    }

                    if(!colAppTag.Exists(x => x.TagId == tagId && x.AppId == appId))
                    {
                        colAppTag.Insert(new AdAppTagPair { AppId = appId, TagId = tagId, UserId = at.App.UserId });
                        colAppTag.EnsureIndex(x => x.AppId);
                        colAppTag.EnsureIndex(x => x.TagId);
                    }
                }
            }
        }

        /// <summary>
        /// An Id below 1 returns false without opening the database. Links are removed before the
        /// tag, so even when no tag has that Id, its links are gone before false is returned.
        /// </summary>
        public static bool DeleteTag(string pathToDb, AdTag t)
        {
            if (t.Id < 1) return false;
            using(var db = new LiteDatabase(pathToDb))
            {
                var colApptag = db.GetCollection<AdAppTagPair>("apptag");
                var colTag = db.GetCollection<AdTag>("tags");

                colApptag.DeleteMany(x => x.TagId == t.Id);
                if(colTag.Delete(t.Id) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes only the links between the app and the given tags; the tag records stay, and the
        /// result is always true.
        /// </summary>
        public static bool DeleteTagsOffApp(string pathToDb, AdApp a, List<AdTag> tags)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var colApptag = db.GetCollection<AdAppTagPair>("apptag");

                foreach (var t in tags)
                {
                    colApptag.DeleteMany(x => x.AppId == a.Id && x.TagId == t.Id);
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same steps as DeleteTag, for an app and the links that point to it.
        /// </summary>
        public static bool DeleteApp(string pathToDb, AdApp a)
        {
            if (a.Id < 1) return false;
            using (var db = new LiteDatabase(pathToDb))
            {
                var colApptag = db.GetCollection<AdAppTagPair>("apptag");
                var colApp = db.GetCollection<AdApp>("apps");

                colApptag.DeleteMany(x => x.AppId == a.Id);
                if (colApp.Delete(a.Id) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lazily pairs each client app with its stored record and that record's tags; apps with no
        /// stored match yield nothing. Candidates are narrowed by file name, and the first one that
        /// IsAppVMEqualToAdApp accepts is used. appsFromNL is enumerated while the results are
        /// consumed, so changing it meanwhile makes the enumeration throw.
        /// </summary>
        public static IEnumerable<AdAppTagsAppVMPair> GetAppDbToLocalAppListUpdateList(string pathToDb, ObservableCollection<AppVM> appsFromNL)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var appsCol = db.GetCollection<AdApp>("apps");
                var tagsCol = db.GetCollection<AdTag>("tags");
                var apptagPairsCol = db.GetCollection<AdAppTagPair>("apptag");

                foreach (var appInNL in appsFromNL)
                {

                    AdApp appInDbFound = null;
                    foreach (AdApp appInDb in appsCol.Find(x => x.FileName == appInNL.FileName))
                    {
                        if (IsAppVMEqualToAdApp(appInNL, appInDb))
                        {
                            appInDbFound = appInDb;
                            break;
                        }
                    }          


                    if (appInDbFound != null)
                    {
                        var l = new List<AdTag>();
                        foreach (AdAppTagPair appTagPair in apptagPairsCol.Find(x => x.AppId == appInDbFound.Id))
                        {
                            foreach (AdTag tag in tagsCol.Find(x => x.Id == appTagPair.TagId))
                            {
                                l.Add(tag);
                            }
                        }

                        var rv = new AdAppTagsAppVMPair
                        {
                            AppInDb = appInDbFound,
                            AppInNL = appInNL,
                            Tags = l
                        };
                        yield return rv;

                    }
                }
            }
        }

        /// <summary>
        /// When AppChanged is set or the Id is negative, at.App is inserted as a new record and the
        /// returned id is used for its links; otherwise the stored Id is used. Tags are processed
        /// only when AppChanged or TagsChanged is set, and a link is inserted only if that pair is
        /// not yet stored.
        /// </summary>
        public static void Save(string pathToDb, List<AdAppTags> appTags)
        {
            using (var db = new LiteDatabase(pathToDb))
            {
                var appsCol = db.GetCollection<AdApp>("apps");
                var tagsCol = db.GetCollection<AdTag>("tags");
                var apptagPairsCol = db.GetCollection<AdAppTagPair>("apptag");

                foreach (var at in appTags)
                {

                    int appId = at.App.Id;

                    if (at.AppChanged || appId < 0)
                    {
                        appId = (int)appsCol.Insert(at.App);
                    }

                    if (at.AppChanged || at.TagsChanged)
                    {
                        foreach (var tag in at.Tags)
                        {

                            // A tag with a nonzero Id keeps that Id for the link even when its
                            // name is already stored under another Id.
                            int tagId = tag.Id;

                            // When the name already exists, a tag with Id 0 takes the stored tag's
                            // Id for the link.
                            var existingTag = tagsCol.FindOne(x => x.Name == tag.Name);
                            if (existingTag == null) // #if tag is new, insert to db
                            {
                                tagId = (int)tagsCol.Insert(tag);
                                tagsCol.EnsureIndex(x => x.Name);
                            }
                            else if (tagId == 0)
                            {
                                tagId = existingTag.Id;
                            }

                            if (!apptagPairsCol.Exists(x => x.TagId == tagId && x.AppId == appId)) // #if this app-tag pair not exists, insert to db
                            {
                                apptagPairsCol.Insert(new AdAppTagPair { AppId = appId, TagId = tagId });
                                apptagPairsCol.EnsureIndex(x => x.AppId);
                                apptagPairsCol.EnsureIndex(x => x.TagId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives a 64-bit user id from a string: the same string always gives the same id, and
        /// null or empty gives 0.
        /// </summary>
        public static long GetUserIdFromString(string userStr)
        {
            return GetInt64HashCode(userStr);
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the text with SHA-256, then folds the 32-byte
        /// digest into 64 bits with XOR.
        /// </summary>
        private static Int64 GetInt64HashCode(string strText)
        {
            Int64 hashCode = 0;
            if (!string.IsNullOrEmpty(strText))
            {
                //Unicode Encode Covering all characterset
                byte[] byteContents = Encoding.Unicode.GetBytes(strText);
                System.Security.Cryptography.SHA256 hash =
                new System.Security.Cryptography.SHA256CryptoServiceProvider();
                byte[] hashText = hash.ComputeHash(byteContents);
                Int64 hashCodeStart = BitConverter.ToInt64(hashText, 0);
                Int64 hashCodeMedium = BitConverter.ToInt64(hashText, 8);
                // Bytes 0–7, 8–15 and 24–31 are combined, and bytes 16–23 are not used.
                // BitConverter reads each slice in the machine's byte order.
                Int64 hashCodeEnd = BitConverter.ToInt64(hashText, 24);
                hashCode = hashCodeStart ^ hashCodeMedium ^ hashCodeEnd;
            }
            return (hashCode);
        }
        #endregion
    }
}
