/*
 * Collects matching line indexes from a sequence on a background task so the list can grow while
 * it is being read. The sequence mixes line indexes and progress values. Each index is appended
 * under a lock on the list, and `Fetch` takes the same lock to copy a range. `CountChanged` fires
 * at most about once a second during loading and once more at the end. `CancelLoad` stops the loop
 * before it takes the next item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LogGrok.Core;

namespace LogGrok.LogView {
  public class DynamicFilteredLinesProvider : IItemProvider<int> {
    public DynamicFilteredLinesProvider(IEnumerable<LineOrProgress> indexes) {
      _foundLineIndexes = new List<int>();

      CountChanged += _ => { };
      // This built-in handler keeps `Progress` current, so callers can poll it instead of
      // subscribing.
      ProgressChanged += progress => { Progress = progress; };

      _cancellationTokenSource = new CancellationTokenSource();
      Task.Run(() => {
        // Starting at tick zero makes the first found line report the count right away.
        var time = new DateTime(0);

        // The loop checks for cancellation before each item, so cancelling stops enumeration of
        // the source rather than only skipping items.
        foreach (var item in indexes.TakeWhile(_ => !_cancellationTokenSource.Token.IsCancellationRequested)) {
          var line = item as LineOrProgress.Line;
          if (line != null) {
            lock (_foundLineIndexes)
              _foundLineIndexes.Add(line.index);
            var now = DateTime.Now;
            // This limits count updates to about one per second; indexes found in between are
            // reported by a later update or the final one.
            if (now - time > TimeSpan.FromSeconds(1)) {
              time = now;
              CountChanged(Count);
            }
          } else {
            var progress = item as LineOrProgress.Progress;
            if (progress != null)
              ProgressChanged(progress.value);
          }
        }

        CountChanged(Count);
      }, _cancellationTokenSource.Token);
    }

    public int Count { get { return _foundLineIndexes.Count; } }

    public double Progress { get; private set; }

    public IList<int> Fetch(int start, int end) {
      lock(_foundLineIndexes) {
        // `end` is inclusive, so `Fetch(10, 14)` returns up to five indexes. The array is copied
        // inside the lock, so the result does not change as the loader adds more.
        return _foundLineIndexes.Skip(start).Take(end - start + 1).ToArray();
      }
    }

    public int Search(int wildcard) {
      throw new NotSupportedException();
    }

    public void CancelLoad() {
      _cancellationTokenSource.Cancel();
    }

    public event Action<int> CountChanged;
    public event Action<double> ProgressChanged;

    readonly List<int> _foundLineIndexes;
    readonly CancellationTokenSource _cancellationTokenSource;
  }
}
