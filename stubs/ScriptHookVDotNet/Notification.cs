// Stand-in for the game's notification feed (ScriptHookVDotNet v3's GTA.UI), not the real one: each
// post is kept in Feed, for the host and tests to read, and printed to the console.
using System;
using System.Collections.Generic;

namespace GTA.UI
{
    public sealed class FeedPost
    {
        public string Text, IconDict, IconName, Title, Subtitle;
    }

    public static class Notification
    {
        public static readonly List<FeedPost> Feed = new List<FeedPost>();

        public static void PostTicker(string message, bool isImportant, bool cacheMessage) => Post(new FeedPost { Text = message });

        internal static void Post(FeedPost post)
        {
            Feed.Add(post);
            Console.WriteLine("[feed {0:0.0}s] {1} | {2} | {3}/{4}\n  {5}", Game.GameTime / 1000.0,
                post.Title, post.Subtitle, post.IconDict, post.IconName, post.Text.Replace("\n", "\n  "));
        }
    }
}
