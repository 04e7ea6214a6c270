/*
 * Runs the plug-in against the in-memory host. Each test builds a FrontHost, starts EntryPoint and
 * feeds orders, then uses WaitIdle to let the plug-in's reactions settle before checking item
 * comments and log lines.
 */
using System;
using System.Linq;
using StandInHost;
using Xunit;

namespace Plugin.Tests
{
    // One class: the tests share static state, so xunit runs them one at a time.
    public class EntryPointTests
    {
        private const string Comment = "Приготовить к 13.12 18:30";
        private static readonly DateTime ExpectedDeliverTime = new DateTime(2026, 12, 13, 18, 30, 0);
        private static readonly string[] NoItems = Array.Empty<string>();
        private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(1);

        [Fact]
        public void CommentsOnlyCookingItemsOfEvoOrders()
        {
            // The host comes first, since its constructor fills the PluginContext statics that the
            // start reads.
            var host = new FrontHost(Consts.IikoUserPin);
            using (new EntryPoint())
            {
                host.AddOrder("EVO", ExpectedDeliverTime, new[] { "Pizza", "Soup" }, new[] { "Cola" });
                host.AddOrder("Site", ExpectedDeliverTime, new[] { "Salad" }, NoItems);
                host.WaitIdle(Quiet);

                var orders = host.GetOrders();
                // Items keep AddOrder's order, cooking items before others: Pizza and Soup get the
                // comment, while Cola, not a cooking item, stays null.
                Assert.Equal(new[] { Comment, Comment, null }, orders[0].Items.Select(item => item.Comment));
                // Site is not EVO, so its order is left alone.
                Assert.Null(orders[1].Items.Single().Comment);
                Assert.Contains(host.LogLines, line => line.StartsWith("INFO К заказу 1"));
            }
        }

        [Fact]
        public void StartLogsAndFillsLocator()
        {
            var host = new FrontHost(Consts.IikoUserPin);
            using (new EntryPoint())
            {
                // The quotes come from Serilog rendering string values.
                Assert.Contains("INFO Plugin \"iiko-efood\" \"0.1.1\" (\"market\") started.", host.LogLines);
                Assert.Same(host, PluginContext.Operations);
                Assert.NotNull(PluginContext.Credentials);
                Assert.Same(host, PluginContext.Services.GetService(typeof(Resto.Front.Api.ILicensingService)));
            }
        }

        [Fact]
        public void FailedStartIsLoggedAndStopStillCompletes()
        {
            // With no PINs, AuthenticateByPin throws, so the start fails when the credentials are
            // resolved.
            var host = new FrontHost();
            var entryPoint = new EntryPoint();
            Assert.Contains(host.LogLines, line => line.StartsWith("ERROR") && line.Contains("ICredentials"));

            entryPoint.Dispose();
            Assert.Equal("INFO Plugin stopped.", host.LogLines.Last());
        }

        [Fact]
        public void StopEndsSubscriptions()
        {
            var host = new FrontHost(Consts.IikoUserPin);
            // The plug-in is stopped before any order exists, so the order added next must get no
            // reaction.
            new EntryPoint().Dispose();
            Assert.Equal("INFO Plugin stopped.", host.LogLines.Last());

            host.AddOrder("EVO", ExpectedDeliverTime, new[] { "Pizza" }, NoItems);
            host.WaitIdle(Quiet);
            Assert.Null(host.GetOrders().Single().Items.Single().Comment);
        }

        [Fact]
        public void ItemAddedWhileOrderIsInUseIsCommentedOnceFree()
        {
            System.Threading.ThreadPool.SetMinThreads(8, 8);
            var host = new FrontHost(Consts.IikoUserPin);
            using (new EntryPoint())
            {
                var id = host.AddOrder("EVO", ExpectedDeliverTime, new[] { "Pizza" }, NoItems);
                host.WaitIdle(Quiet);
                // While the order is in use, SubmitChanges throws, so the Soup added next is not
                // commented through the four further changes.
                host.SetInUse(id, true);
                host.ChangeOrder(id, order => order.Items.Add(new CookingItem { Name = "Soup" }));
                Enumerable.Range(0, 4).ToList().ForEach(_ => host.ChangeOrder(id, order => { }));
                host.WaitIdle(Quiet);
                Assert.Null(host.GetOrders().Single().Items.Last().Comment);

                // SetInUse raises no change, so the Soup comment that follows comes from the
                // plug-in trying again by itself, giving two log lines for order 1.
                host.SetInUse(id, false);
                host.WaitIdle(TimeSpan.FromSeconds(3));
                Assert.All(host.GetOrders().Single().Items, item => Assert.Equal(Comment, item.Comment));
                Assert.Equal(2, host.LogLines.Count(line => line.StartsWith("INFO К заказу 1")));
            }
        }
    }
}
