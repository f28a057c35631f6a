// Stands in for the Google Play Games plug-in (PlayGamesPlatform, saved games): not signed in, so
// every saved-game request answers AuthenticationError.
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform msInstance = new PlayGamesPlatform();
        private readonly BasicApi.SavedGame.ISavedGameClient mSavedGame = new BasicApi.SavedGame.SignedOutSavedGameClient();

        public static PlayGamesPlatform Instance
        {
            get { return msInstance; }
        }

        public BasicApi.SavedGame.ISavedGameClient SavedGame
        {
            get { return mSavedGame; }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork = 0 }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        private TimeSpan? mPlayedTime;

        public struct Builder
        {
            private TimeSpan? mPlayedTime;

            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
            {
                mPlayedTime = newPlayedTime;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                SavedGameMetadataUpdate update = new SavedGameMetadataUpdate();
                // Only the played time is kept, and nothing reads it back; the plug-in's update
                // also carries a description and cover image.
                update.mPlayedTime = mPlayedTime;
                return update;
            }
        }
    }

    public enum SavedGameRequestStatus { Success = 1, AuthenticationError = -3 }

    public enum ConflictResolutionStrategy { UseLongestPlaytime = 1 }

    internal class SignedOutSavedGameClient : ISavedGameClient
    {
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            // Answers AuthenticationError with null metadata before the call returns, where the
            // plug-in calls back later.
            callback(SavedGameRequestStatus.AuthenticationError, null);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            callback(SavedGameRequestStatus.AuthenticationError, null);
        }
    }
}
