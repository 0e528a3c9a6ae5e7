// Stand-in for UniRx: Subscribe with callbacks. The callbacks run where the stream delivers
// its events, which for every stream of this stand-in is the engine's frame loop. An error
// that reaches a Subscribe without onError is thrown there, so the engine logs it as Unity
// does.
using System;
using System.Runtime.ExceptionServices;

namespace UniRx
{
	public static class ObservableExtensions
	{
		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return Subscribe(source, onNext, Rethrow);
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (onNext == null) throw new ArgumentNullException(nameof(onNext));
			if (onError == null) throw new ArgumentNullException(nameof(onError));
			return source.Subscribe(System.Reactive.Observer.Create(onNext, onError));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			return source.Subscribe(System.Reactive.Observer.Create(onNext, onError, onCompleted));
		}

		static void Rethrow(Exception e)
		{
			ExceptionDispatchInfo.Capture(e).Throw();
		}
	}
}
