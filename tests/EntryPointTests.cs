using System;
using System.Linq;
using StandInHost;
using Xunit;

namespace Plugin.Tests
{
    public class EntryPointTests
    {
        private const string Comment = "Приготовить к 13.12 18:30";
        private static readonly DateTime ExpectedDeliverTime = new DateTime(2026, 12, 13, 18, 30, 0);
        private static readonly string[] NoItems = Array.Empty<string>();
        private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(1);

        [Fact]
        public void CommentsOnlyCookingItemsOfEvoOrders()
        {
            var host = new FrontHost(Consts.IikoUserPin);
            using (new EntryPoint())
            {
                host.AddOrder("EVO", ExpectedDeliverTime, new[] { "Pizza", "Soup" }, new[] { "Cola" });
                host.AddOrder("Site", ExpectedDeliverTime, new[] { "Salad" }, NoItems);
                host.WaitIdle(Quiet);

                var orders = host.GetOrders();
                Assert.Equal(new[] { Comment, Comment, null }, orders[0].Items.Select(item => item.Comment));
                Assert.Null(orders[1].Items.Single().Comment);
            }
        }
    }
}
