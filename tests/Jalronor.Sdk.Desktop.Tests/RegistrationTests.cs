/*
 * Checks that each listed registration extension throws InvalidOperationException when called a
 * second time on the same ServiceCollection, and that the in-memory saved-projects store refuses a
 * prefix containing slashes.
 */
using System.Text.Json.Nodes;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.History;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class RegistrationTests
{
    [Fact]
    public void Each_composition_that_is_made_once_refuses_a_second_call()
    {
        var runs = new HistoryOptions<string> { MaxPerScope = 5, SearchText = item => item };
        Action<IServiceCollection>[] twice =
        [
            services => services.AddDesktopConfirmations(_ => { }),
            services => services.AddDesktopReopening(),
            services => services.AddInMemoryDesktopEditorSessions(new JsonObject()),
            services => services.AddInMemoryDesktopHistory("runs", runs),
            services => services.AddInMemoryDesktopSavedProjects<Db>("tests"),
        ];

        foreach (var add in twice)
        {
            // A fresh collection per entry, so the second call can only fail because of the first
            // one on that collection.
            var services = new ServiceCollection();
            add(services);
            Assert.Throws<InvalidOperationException>(() => add(services));
        }

        Assert.Throws<ArgumentException>(() => new ServiceCollection().AddInMemoryDesktopSavedProjects<Db>("foo/saved-projects/"));
    }
}
