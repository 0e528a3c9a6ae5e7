// Stand-in for UniRx: the Observable factory methods and operators the game uses. System.Reactive
// does the work behind them (used inside this assembly only; the game sees UniRx's names), with
// time on the engine's frame loop: Timer, Timeout and OnErrorRetry's delay count scaled game
// time (Time.time), and EveryFixedUpdate ticks once a frame, the engine's one fixed step.
using System;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class Observable
	{
		// ---------------------------------------------------------------- factories

		/// <summary>One value (0) after dueTime of game time, then completes.</summary>
		public static IObservable<long> Timer(TimeSpan dueTime)
		{
			return Rx.Timer(dueTime, FrameLoopScheduler.Instance);
		}

		/// <summary>0, 1, 2... once a frame, on the frame loop; never completes.</summary>
		public static IObservable<long> EveryFixedUpdate()
		{
			return Rx.Create<long>(observer => {
				long count = 0;
				return FrameLoopScheduler.Instance.EveryFrame(() => {
					observer.OnNext(count++);
					return true;
				});
			});
		}

		// ---------------------------------------------------------------- operators

		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Rx.Where(source, predicate);
		}

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
		{
			return Rx.Select(source, selector);
		}

		/// <summary>Errors with a TimeoutException when dueTime of game time passes with no value (the clock restarts at each value).</summary>
		public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return Rx.Timeout(source, dueTime, FrameLoopScheduler.Instance);
		}

		/// <summary>
		/// On an error of type TException: calls onError, then subscribes to the source again after
		/// delay of game time, up to retryCount times; the error after the last retry (onError is
		/// called for it too) is passed on. Other errors pass on at once.
		/// </summary>
		public static IObservable<TSource> OnErrorRetry<TSource, TException>(this IObservable<TSource> source, Action<TException> onError, int retryCount, TimeSpan delay)
			where TException : Exception
		{
			return Rx.Defer(() => {
				int retries = 0;
				IObservable<TSource> attempt = null;
				IObservable<TSource> again = Rx.DelaySubscription(Rx.Defer(() => attempt), delay, FrameLoopScheduler.Instance);
				attempt = Rx.Catch<TSource, TException>(source, ex => {
					onError(ex);
					if (retries >= retryCount) return Rx.Throw<TSource>(ex);
					retries++;
					return again;
				});
				return attempt;
			});
		}

		/// <summary>Swallows an error of type TException: calls errorAction and completes with no value.</summary>
		public static IObservable<TSource> CatchIgnore<TSource, TException>(this IObservable<TSource> source, Action<TException> errorAction)
			where TException : Exception
		{
			return Rx.Catch<TSource, TException>(source, ex => {
				errorAction(ex);
				return Rx.Empty<TSource>();
			});
		}

		/// <summary>
		/// Subscribes to the source again each time it completes, until the component (or its
		/// GameObject) is destroyed; then the stream completes and drops the source. A value that
		/// comes after the destruction is not passed on.
		/// </summary>
		public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, Component target)
		{
			return Rx.Create<T>(observer => {
				if (target == null) {
					observer.OnCompleted();
					return Disposable.Empty;
				}
				SerialDisposable current = new SerialDisposable();
				bool finished = false;
				IDisposable watch = null;

				Action finish = () => {
					if (finished) return;
					finished = true;
					watch?.Dispose();
					current.Dispose();
					observer.OnCompleted();
				};

				Action subscribe = null;
				subscribe = () => {
					bool subscribing = true, completedWhileSubscribing = false;
					IObserver<T> inner = System.Reactive.Observer.Create<T>(
						x => {
							if (finished) return;
							if (target == null) finish();
							else observer.OnNext(x);
						},
						ex => {
							if (finished) return;
							finished = true;
							watch?.Dispose();
							observer.OnError(ex);
						},
						() => {
							if (finished) return;
							if (target == null) finish();
							else if (subscribing) completedWhileSubscribing = true;
							else subscribe();
						});
					current.Disposable = source.Subscribe(inner);
					subscribing = false;
					// A source that completes as soon as it is subscribed is taken again on the
					// next frame, so it can't hold the loop.
					if (completedWhileSubscribing && !finished) {
						current.Disposable = FrameLoopScheduler.Instance.Schedule(0, (s, _) => {
							if (finished) return Disposable.Empty;
							if (target == null) finish();
							else subscribe();
							return Disposable.Empty;
						});
					}
				};

				watch = FrameLoopScheduler.Instance.EveryFrame(() => {
					if (finished) return false;
					if (target == null) {
						finish();
						return false;
					}
					return true;
				});
				subscribe();
				return Disposable.Create(() => {
					finished = true;
					watch.Dispose();
					current.Dispose();
				});
			});
		}
	}
}
