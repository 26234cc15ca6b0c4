using System;
using System.Threading;
using Xunit;

namespace DordaTec.Common.Tests
{
    public static class Wait
    {
        /// <summary>
        /// Polls every 100 ms until the condition holds or the seconds run out, then asserts it.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }
    }
}
