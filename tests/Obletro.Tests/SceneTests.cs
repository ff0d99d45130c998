/*
 * Starts the content server, logs in, then selects each tab index in turn and checks that only the
 * page at that index prints anything for show; any logged error fails the test.
 */
using System.Linq;
using Obletro.Tests.Support;
using Obletro.UI;
using UnityEngine;
using Xunit;

namespace Obletro.Tests
{
    [Collection("Engine")]
    public class SceneTests
    {
        [Fact]
        public void SceneBuildsInjectsAndEachTabOpensItsPage()
        {
            ContentServer.Start();
            using var app = new App();
            app.Login();
            var pages = new[] { "LibraryUI", "StudentsList", "CreatorUI", "HotspotEditUI", "CreateGroups", "StartLessonsPage" };

            for (var i = 0; i < pages.Length; i++)
            {
                app.Do($"call Navigation.GoToTab {i}");
                // The condition never holds, so this only steps frames for about a tenth of a
                // second.
                app.RunUntil(() => false, 0.1f);
                Assert.All(pages, p => Assert.Equal(p == pages[i], app.Do($"show {p}") != ""));
            }
            Assert.True(app.Errors.Count == 0, string.Join("\n", app.Errors));
        }
    }
}
