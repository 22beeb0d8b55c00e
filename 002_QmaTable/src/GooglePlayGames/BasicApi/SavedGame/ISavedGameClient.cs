/*
 * Defines the saved-game client contract: open a save by filename with automatic or manual
 * conflict resolution, read or commit its binary data, delete it, list all saves or show a
 * selection UI. Each asynchronous call reports through a callback that pairs a status enum with
 * metadata, data or a list. In a manual resolution the conflict callback receives the original and
 * unmerged metadata with their byte arrays, and a resolver whose ChooseMetadata takes the version
 * to keep.
 */
namespace GooglePlayGames.BasicApi.SavedGame
{
    using GooglePlayGames.BasicApi;
    using System;
    using System.Collections.Generic;

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime = 0,
        UseOriginal = 1,
        UseUnmerged = 2
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public interface ISavedGameClient
    {
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void Delete(ISavedGameMetadata metadata);
        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
    }

    public interface ISavedGameMetadata
    {
        string CoverImageURL { get; }
        string Description { get; }
        string Filename { get; }
        bool IsOpen { get; }
        DateTime LastModifiedTimestamp { get; }
        TimeSpan TotalTimePlayed { get; }
    }

    /// <summary>
    /// Success is the only positive value; every error is a negative code from -1 to -4.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        Success = 1,
        AuthenticationError = -3,
        BadInputError = -4,
        InternalError = -2,
        TimeoutError = -1
    }

    /// <summary>
    /// Unlike SavedGameRequestStatus, internal error is -1 and timeout is -2; the two non-error
    /// outcomes are the positive values.
    /// </summary>
    public enum SelectUIStatus
    {
        AuthenticationError = -3,
        BadInputError = -4,
        InternalError = -1,
        SavedGameSelected = 1,
        TimeoutError = -2,
        UserClosedUI = 2
    }
}
