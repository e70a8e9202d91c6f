/*
 * A bounded first-in, first-out queue of work delegates built on a Channel.
 * QueueBackgroundWorkItemAsync rejects null and, once capacity items are waiting, waits until
 * DequeueAsync frees room. DequeueAsync waits for an item or for the token's cancellation.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Application.Interfaces
{
  public class BackgroundTaskQueue : IBackgroundTaskQueue
  {
    private readonly Channel<Func<CancellationToken, ValueTask>> _queue;
    public BackgroundTaskQueue(int capacity)
    {
      var options = new BoundedChannelOptions(capacity) { FullMode = BoundedChannelFullMode.Wait };

      _queue = Channel.CreateBounded<Func<CancellationToken, ValueTask>>(options);
    }

    public async ValueTask QueueBackgroundWorkItemAsync(Func<CancellationToken, ValueTask> workItem)
    {
      if (workItem == null)
      {
        throw new ArgumentNullException(nameof(workItem));
      }

      await _queue.Writer.WriteAsync(workItem);
    }

    public async ValueTask<Func<CancellationToken, ValueTask>> DequeueAsync(CancellationToken cancellationToken)
    {
      return await _queue.Reader.ReadAsync(cancellationToken);
    }
  }
}
