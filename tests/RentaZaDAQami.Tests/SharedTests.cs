using System;
using System.Threading;
using System.Threading.Tasks;
using RentaZa.DAQami.Shared;
using Xunit;

namespace RentaZaDAQami.Tests
{
    public class SharedTests
    {
        [Fact]
        public async Task WhenAllCancelOnException_CancelsTheSourceAndCarriesTheFault()
        {
            var source = new CancellationTokenSource();
            var waiting = TaskUtils.RunLongRunning(() => source.Token.WaitHandle.WaitOne(5000));
            var failing = Task.Run(() => { throw new InvalidOperationException("boom"); });
            await Assert.ThrowsAsync<InvalidOperationException>(() => TaskUtils.WhenAllCancelOnException(new[] { waiting, failing }, source));
            Assert.True(source.IsCancellationRequested);
        }
    }
}
