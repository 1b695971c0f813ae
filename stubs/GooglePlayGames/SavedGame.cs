// Plain stand-in for the Play Games saved-games service: files held in memory, one a name, and every
// answer given at once.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Only two statuses here; the plugin also reports timeout, internal and bad-input errors.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        Success,
        AuthenticationError
    }

    public interface ISavedGameMetadata
    {
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    /// <summary>
    /// One copy of a file: the version it was opened at and its bytes.
    /// </summary>
    internal class SavedGameMetadata : ISavedGameMetadata
    {
        internal readonly SavedFile File;
        internal readonly int Version;
        internal readonly byte[] Data;

        internal SavedGameMetadata(SavedFile file, int version, byte[] data)
        {
            File = file;
            Version = version;
            Data = data;
        }
    }

    /// <summary>
    /// A commit on an older version than the current one is kept as the conflicting copy until the
    /// next open has the conflict resolved.
    /// </summary>
    internal class SavedFile : IConflictResolver
    {
        internal int Version;
        internal byte[] Data = new byte[0];
        internal byte[] ConflictingData;

        public void ChooseMetadata(ISavedGameMetadata chosenMetadata)
        {
            Data = ((SavedGameMetadata)chosenMetadata).Data;
            ConflictingData = null;
            Version++;
        }
    }

    internal class SavedGameClient : ISavedGameClient
    {
        private readonly PlayGamesPlatform _platform;
        private readonly Dictionary<string, SavedFile> _files = new Dictionary<string, SavedFile>();

        internal SavedGameClient(PlayGamesPlatform platform)
        {
            _platform = platform;
        }

        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            if (!_platform.IsSignedIn)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (!_files.TryGetValue(filename, out SavedFile file))
            {
                file = _files[filename] = new SavedFile();
            }
            if (file.ConflictingData != null)
            {
                var original = new SavedGameMetadata(file, file.Version, file.Data);
                var unmerged = new SavedGameMetadata(file, file.Version, file.ConflictingData);
                // Here the open completes right after this callback returns, resolved or not; in
                // the Play Games plugin it completes only once the resolver has chosen.
                conflictCallback(file, original, prefetchDataOnConflict ? original.Data : null, unmerged, prefetchDataOnConflict ? unmerged.Data : null);
            }
            completedCallback(SavedGameRequestStatus.Success, new SavedGameMetadata(file, file.Version, file.Data));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (!_platform.IsSignedIn)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, ((SavedGameMetadata)metadata).File.Data);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!_platform.IsSignedIn)
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            var opened = (SavedGameMetadata)metadata;
            SavedFile file = opened.File;
            // A commit on stale metadata leaves Data and Version unchanged and only stores the
            // copy as a conflict for the next open.
            if (opened.Version == file.Version)
            {
                file.Data = updatedBinaryData;
                file.Version++;
            }
            else
            {
                file.ConflictingData = updatedBinaryData;
            }
            callback(SavedGameRequestStatus.Success, new SavedGameMetadata(file, file.Version, file.Data));
        }
    }
}
