/*
 * Covers the Wildcat request types against a connected server: browsing, search, folders, file
 * content, renames, moves, copies, deletes, tags, versions and people. The helpers make a fresh
 * temporary file for each upload, send requests through Env.Direct or ExecuteRequest, and download
 * to a new temporary path for reading back. Most tests start in a folder from Env.NewFolder and
 * compare file name lists sorted by name, so the order the server returns does not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Elnerex.Wildcat.RestClient.Wildcat;
using Xunit;

namespace Elnerex.Wildcat.RestClient.Tests
{
    public class WildcatTests
    {
        private static string LocalFile(string name, string content)
        {
            // Each file gets its own new folder, so a local name can repeat across calls, as v.txt
            // does in the versions test, without overwriting.
            var folder = Path.Combine(Path.GetTempPath(), "wildcat-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        private static WildcatFile Upload(WildcatFolder folder, string name, string content, string targetName = null)
        {
            // A null targetName keeps the local name, while a value names the file on upload.
            return Env.Direct<WildcatFile>(new WildcatUploadFileRequest(folder.Id, LocalFile(name, content), targetName));
        }

        private static string Download(string fileId)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A null result is what a successful download is expected to give; the content is then
            // read from path.
            Assert.Null(Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatDownloadFileRequest(fileId, path))));
            return File.ReadAllText(path);
        }

        private static List<string> FileNames(WildcatFolder folder, bool showDeleted = false)
        {
            return Env.Direct<List<WildcatFile>>(new WildcatGetFileListRequest(folder.Id, showDeleted)).Select(f => f.Name).OrderBy(n => n).ToList();
        }

        [Fact]
        public void BrowseListsFoldersAndFilesAndCountsDeletedOnlyWhenAsked()
        {
            var folder = Env.NewFolder("browse");
            Env.Direct<WildcatFolder>(new WildcatCreateFolderRequest(folder.Id, "inner"));
            var kept = Upload(folder, "kept.txt", "kept content");
            var gone = Upload(folder, "gone.txt", "gone");
            // gone.txt is soft deleted, so it shows only when showDeleted is true and is counted
            // only by the folder request passing true.
            Assert.Null(Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatDeleteFileRequest(gone.Id))));

            Assert.Equal("inner", Assert.Single(Env.Direct<List<WildcatFolder>>(new WildcatGetFolderListRequest(folder.Id))).Name);
            Assert.Equal(new[] { "kept.txt" }, FileNames(folder));
            Assert.Equal(new[] { "gone.txt", "kept.txt" }, FileNames(folder, true));

            var counted = Env.Direct<WildcatFolder>(new WildcatGetFolderRequest(folder.Id, false));
            Assert.Equal(1, counted.FileCount);
            Assert.Equal(1, counted.SubFolderCount);
            Assert.Equal(2, Env.Direct<WildcatFolder>(new WildcatGetFolderRequest(folder.Id, true)).FileCount);

            var file = Env.Direct<WildcatFile>(new WildcatGetFileRequest(kept.Id));
            Assert.Equal(folder.Id, file.ParentId);
            Assert.Equal("acc-ann", file.AccountRefId);
            Assert.Equal("/Ann's Files/" + folder.Name, file.Path);
            // 12 is the byte length of "kept content".
            Assert.Equal(12, file.Size);
            Assert.Equal(Env.Ann, file.CreatedBy);
            Assert.Contains("write", file.Permissions);
            // Duration makes the difference absolute, so a clock a little ahead or behind still
            // passes within five minutes.
            Assert.True((DateTime.UtcNow - file.CreatedDate).Duration() < TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void SearchFindsTheAccountsFilesByName()
        {
            var folder = Env.NewFolder("search");
            // An eight-character token shared by two names lets the search find only this run's
            // two files, not other.txt.
            var token = Guid.NewGuid().ToString("N").Substring(0, 8);
            Upload(folder, "report-" + token + ".txt", "one");
            Upload(folder, "draft-" + token + ".txt", "two");
            Upload(folder, "other.txt", "three");

            var found = Env.Direct<List<WildcatFile>>(new WildcatSearchFilesRequest("acc-ann", token));
            Assert.Equal(new[] { "draft-" + token + ".txt", "report-" + token + ".txt" }, found.Select(f => f.Name).OrderBy(n => n));
        }

        [Fact]
        public void FoldersAreCreatedRenamedAndMoved()
        {
            var folder = Env.NewFolder("folders");
            var target = Env.Direct<WildcatFolder>(new WildcatCreateFolderRequest(folder.Id, "target"));
            var moving = Env.Direct<WildcatFolder>(new WildcatCreateFolderRequest(folder.Id, "first name"));
            Assert.Equal(folder.Id, moving.ParentId);

            Assert.Equal("second name", Env.Direct<WildcatFolder>(new WildcatRenameFolderRequest(moving.Id, "second name")).Name);
            // A move can also rename: the folder keeps its id and gets the new parent and name.
            var moved = Env.Direct<WildcatFolder>(new WildcatMoveFolderRequest(moving.Id, "moved name", target.Id));
            Assert.Equal(target.Id, moved.ParentId);
            Assert.Equal("moved name", moved.Name);
            Assert.Equal(moving.Id, Assert.Single(Env.Direct<List<WildcatFolder>>(new WildcatGetFolderListRequest(target.Id))).Id);
        }

        [Fact]
        public void FileContentIsUploadedUpdatedAndDownloaded()
        {
            var folder = Env.NewFolder("content");
            Assert.Equal("own-name.txt", Upload(folder, "own-name.txt", "first").Name);
            var file = Upload(folder, "local.txt", "first", "target-name.txt");
            Assert.Equal("target-name.txt", file.Name);
            // A new upload starts at sync version 1, and an update that passes the current version
            // gets the next one, here 2.
            Assert.Equal(1, file.SyncVersion);

            var updated = Env.Direct<WildcatFile>(new WildcatUpdateContentRequest(file.Id, LocalFile("new.txt", "second content"), file.SyncVersion));
            Assert.Equal(2, updated.SyncVersion);
            Assert.Equal("second content", Download(file.Id));
        }

        [Fact]
        public void UploadingAMissingLocalFileFailsWithoutSending()
        {
            var folder = Env.NewFolder("missing");
            var missing = Path.Combine(Path.GetTempPath(), "no-such-file-" + Guid.NewGuid().ToString("N"));
            var recorder = Env.Queue(r => new WildcatUploadFileRequest(folder.Id, missing, null, r));
            // The missing file is found before sending, so the error holds a FileNotFoundException
            // and no server code, and the folder stays empty even with deleted items shown.
            Assert.Equal("failed ", recorder.Events.Single());
            Assert.IsType<FileNotFoundException>(recorder.Error.Exception);
            Assert.Empty(FileNames(folder, true));
        }

        [Fact]
        public void FilesAreRenamedMovedCopiedAndDeleted()
        {
            var folder = Env.NewFolder("files");
            var target = Env.Direct<WildcatFolder>(new WildcatCreateFolderRequest(folder.Id, "target"));
            var file = Upload(folder, "a.txt", "file content");

            Assert.Equal("b.txt", Env.Direct<WildcatFile>(new WildcatRenameFileRequest(file.Id, "b.txt")).Name);
            var moved = Env.Direct<WildcatFile>(new WildcatMoveFileRequest(file.Id, "c.txt", target.Id));
            // Moving keeps the id, while the copy below gets a new one in the original folder.
            Assert.Equal(file.Id, moved.Id);
            Assert.Equal(target.Id, moved.ParentId);
            var copy = Env.Direct<WildcatFile>(new WildcatCopyFileRequest(file.Id, "copy.txt", folder.Id));
            Assert.NotEqual(file.Id, copy.Id);
            Assert.Equal(folder.Id, copy.ParentId);
            Assert.Equal("file content", Download(copy.Id));

            // Deleting the moved file empties target and leaves only the copy in folder.
            Assert.Null(Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatDeleteFileRequest(moved.Id))));
            Assert.Empty(FileNames(target));
            Assert.Equal(new[] { "copy.txt" }, FileNames(folder));
        }

        [Fact]
        public void RecordsAreSoftDeletedUndeletedAndDestroyed()
        {
            var folder = Env.NewFolder("delete");
            var file = Upload(folder, "d.txt", "d");

            // A deleted record is hidden from the list but still readable as soft deleted, and
            // undelete brings it back.
            Assert.Equal(new[] { file.Id }, Env.Direct<DeleteWildcatRecordsResults>(new WildcatDeleteRecordRequest(file.Id)).SuccessfulItems);
            Assert.Empty(FileNames(folder));
            Assert.True(Env.Direct<WildcatFile>(new WildcatGetFileRequest(file.Id)).SoftDeleted);
            Env.Direct<DeleteWildcatRecordsResults>(new WildcatUndeleteRecordRequest(file.Id));
            Assert.Equal(new[] { "d.txt" }, FileNames(folder));

            // Destroying the folder takes its file with it, so the file is then NotFound rather
            // than soft deleted.
            Assert.Equal(new[] { folder.Id }, Env.Direct<DeleteWildcatRecordsResults>(new WildcatDestroyRecordRequest(folder.Id)).SuccessfulItems);
            Assert.Equal(HttpStatusCode.NotFound, Env.Direct<RestRequestError>(new WildcatGetFileRequest(file.Id)).HttpStatusCode);

            // An unknown id does not fail the call; it is listed in FailedItems instead.
            var unknown = Env.Direct<DeleteWildcatRecordsResults>(new WildcatDeleteRecordRequest("no-such-item"));
            Assert.Empty(unknown.SuccessfulItems);
            Assert.Equal(new[] { "no-such-item" }, unknown.FailedItems);
        }

        [Fact]
        public void TagsAreSetReadAndRemoved()
        {
            var file = Upload(Env.NewFolder("tags"), "t.txt", "t");
            // The quote in 12" green checks escaping, and the tags come back in the order they
            // were set.
            Assert.Null(Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatSetTagsRequest(file.Id, new List<string> { "red", "12\" green", "blue" }))));
            Assert.Equal(new[] { "red", "12\" green", "blue" }, Env.Direct<List<string>>(new WildcatGetTagsRequest(file.Id)));

            Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatRemoveTagsRequest(file.Id, new List<string> { "12\" green" })));
            Assert.Equal(new[] { "red", "blue" }, Env.Direct<WildcatFile>(new WildcatGetFileRequest(file.Id)).Tags);
            Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatRemoveAllTagsRequest(file.Id)));
            Assert.Empty(Env.Direct<List<string>>(new WildcatGetTagsRequest(file.Id)));
        }

        [Fact]
        public void VersionsAreCreatedListedDownloadedPromotedDescribedAndDeleted()
        {
            var folder = Env.NewFolder("versions");
            var file = Upload(folder, "v.txt", "content one");
            // Quotes and backslashes in the description check that they survive encoding.
            var first = Env.Direct<WildcatFileVersion>(new WildcatCreateFileVersionRequest(file.Id, "first \"draft\" in C:\\docs"));
            Assert.Equal("1", first.VersionNumber);
            Assert.Equal("first \"draft\" in C:\\docs", first.VersionDescription);
            Assert.Equal(Env.Ann, first.VersionCreatedBy);
            // The update passes sync version 1, the upload's, so the content changes before the
            // second version is taken.
            Env.Direct<WildcatFile>(new WildcatUpdateContentRequest(file.Id, LocalFile("v.txt", "content two"), 1));
            var second = Env.Direct<WildcatFileVersion>(new WildcatCreateFileVersionRequest(file.Id, "second"));
            Assert.Equal("2", second.VersionNumber);

            Assert.Equal(new[] { first.VersionId, second.VersionId }, Env.Direct<List<WildcatFileVersion>>(new WildcatGetFileVersionListRequest(file.Id)).Select(v => v.VersionId));
            Assert.Equal("second", Env.Direct<WildcatFileVersion>(new WildcatGetFileVersionRequest(file.Id, second.VersionId)).VersionDescription);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Null(Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatDownloadFileVersionRequest(first.VersionId, path))));
            Assert.Equal("content one", File.ReadAllText(path));

            // Promoting version 1 restores its content as sync version 3 (upload 1, update 2,
            // promote 3), and the list then holds a third version described "before revert".
            var promoted = Env.Direct<WildcatFile>(new WildcatPromoteFileVersionRequest(file.Id, first.VersionId, null, true, "before revert"));
            Assert.Equal(3, promoted.SyncVersion);
            Assert.Equal("content one", Download(file.Id));
            var versions = Env.Direct<List<WildcatFileVersion>>(new WildcatGetFileVersionListRequest(file.Id));
            Assert.Equal(new[] { "1", "2", "3" }, versions.Select(v => v.VersionNumber));
            Assert.Equal("before revert", versions[2].VersionDescription);

            Assert.Equal("renamed \"one\"", Env.Direct<WildcatFileVersion>(new WildcatChangeVersionDescriptionRequest(file.Id, first.VersionId, "renamed \"one\"")).VersionDescription);
            // After deletion, version 2 is NotFound.
            Assert.Null(Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatDeleteFileVersionRequest(second.VersionId))));
            Assert.Equal(HttpStatusCode.NotFound, Env.Direct<RestRequestError>(new WildcatGetFileVersionRequest(file.Id, second.VersionId)).HttpStatusCode);
        }

        [Fact]
        public void PeopleAreReadByIdByAccountAndAsContacts()
        {
            Env.Connect();
            var bob = Env.Direct<WildcatUser>(new WildcatGetUserRequest("u-bob"));
            Assert.Equal("bob@example.com", bob.EmailAddress);
            Assert.Equal("Baker", bob.LastName);

            // A null role lists every account user, while "editor" narrows the list to Bob.
            var users = Env.Direct<List<WildcatAccountUser>>(new WildcatGetAccountUsersRequest("acc-ann", null));
            Assert.Equal(new[] { "u-ann", "u-bob", "u-cid" }, users.Select(u => u.UserRefId));
            var cid = users[2];
            Assert.Equal("viewer", cid.AccountRole);
            Assert.Equal("pending", cid.InvitationStatus);
            Assert.Equal("invited", cid.AccountUserStatus);
            Assert.Equal("guest", cid.UserType);
            Assert.Equal("u-bob", Assert.Single(Env.Direct<List<WildcatAccountUser>>(new WildcatGetAccountUsersRequest("acc-ann", "editor"))).UserRefId);

            // The contacts list leaves out the connected user's own address.
            var contacts = Ui.Execute(() => Ui.Client.ExecuteRequest(new WildcatGetContactsRequest(null)));
            Assert.Equal(new[] { "bob@example.com", "cid@example.com" }, Assert.IsType<List<WildcatContact>>(contacts).Select(c => c.PrimaryEmailAddress));
        }
    }
}
