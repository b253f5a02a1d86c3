/*
 * Checks that OnSuccess and OnFailure split an observable of IPOSAsyncResult values by IsSuccess,
 * so each result reaches exactly one side and keeps its order.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using Intuit.LORVIVIO.AddonContracts;
using Xunit;

namespace UnitTests.AddonContracts
{
    public class POSAsyncExtensionsTests
    {
        private class Result : IPOSAsyncResult
        {
            public bool IsSuccess { get; set; }
            public string Message { get; set; }
        }

        [Fact]
        public void EachResultPassesExactlyOneOfSuccessAndFailure()
        {
            var results = new[] { new Result { IsSuccess = true, Message = "a" }, new Result { Message = "b" }, new Result { IsSuccess = true, Message = "c" } }
                .ToObservable();
            // ToList().Wait() blocks until the finite sequence completes, so every element is
            // seen; "b", whose IsSuccess is left false, appears only on the failure side.
            Assert.Equal(new[] { "a", "c" }, results.OnSuccess().Select(r => r.Message).ToList().Wait());
            Assert.Equal(new[] { "b" }, results.OnFailure().Select(r => r.Message).ToList().Wait());
        }
    }
}
