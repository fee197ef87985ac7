/*
 * Scene names given to the scene loader, kept as constants so every caller uses one spelling.
 */
namespace Solitaire.Data
{
    public static class Scenes
    {
        public const string ProfileScene = "ProfileScene";
        public const string MenuScene = "MenuScene";
        public const string GameScene = "GameScene";
        public const string LeaderboardScene = "LeaderboardScene";
        public const string FriendsScene = "FriendsScene";
    }
}
