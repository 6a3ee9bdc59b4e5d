// Stand-in of Unity's Addressables package: UnityEngine.AddressableAssets (Addressables, InvalidKeyException,
// ResourceLocators.IResourceLocator) and UnityEngine.ResourceManagement (AsyncOperationHandle, AsyncOperationHandle<T>,
// AsyncOperationStatus, IResourceLocation, ResourceManager). The player has no content catalogue: every load
// fails at once, its handle completes with Status Failed, Result default and an InvalidKeyException, and fires Completed.
// Nothing is downloaded.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        internal ResourceManager() { }
        internal static AsyncOperationHandle<T> Done<T>(T result, Exception error)
        {
            var op = new Operation<T>();
            op.Finish(result, error);
            return new AsyncOperationHandle<T>(op);
        }
    }

    // the operation behind a handle (Unity keeps it internal too)
    internal sealed class Operation<T>
    {
        internal T Result;
        internal AsyncOperationStatus Status = AsyncOperationStatus.None;
        internal Exception OperationException;
        internal bool IsDone;
        internal bool Released;
        internal Action<AsyncOperationHandle<T>> completed;
        internal Action<AsyncOperationHandle> completedTypeless;

        internal void Finish(T result, Exception error)
        {
            Result = result;
            OperationException = error;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            IsDone = true;
            if (error != null) Debug.LogError(error.Message);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    // a handle can be yielded in a coroutine: as an IEnumerator it has no step left once the operation is done
    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        readonly Operation<TObject> op;
        internal AsyncOperationHandle(Operation<TObject> op) { this.op = op; }

        Operation<TObject> Op => op != null && !op.Released ? op : throw new Exception("Attempting to use an invalid operation handle");
        public bool IsValid() => op != null && !op.Released;
        public bool IsDone => Op.IsDone;
        public AsyncOperationStatus Status => Op.Status;
        public TObject Result => Op.Result;
        public Exception OperationException => Op.OperationException;
        public float PercentComplete => IsDone ? 1f : 0f;
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };
        public System.Threading.Tasks.Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Op.Result);

        // as in Unity, a callback added to a finished operation is called at once
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (Op.IsDone) value(this); else Op.completed += value; }
            remove { Op.completed -= value; }
        }

        internal void Release() { if (op != null) op.Released = true; }

        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) => op == other.op;
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) =>
            new AsyncOperationHandle(handle.op, () => handle.op.IsDone, () => handle.op.Status, () => handle.op.Result, () => handle.op.OperationException, handle.Release);
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        readonly object key;
        readonly Func<bool> isDone;
        readonly Func<AsyncOperationStatus> status;
        readonly Func<object> result;
        readonly Func<Exception> exception;
        readonly Action release;
        internal AsyncOperationHandle(object key, Func<bool> isDone, Func<AsyncOperationStatus> status, Func<object> result, Func<Exception> exception, Action release)
        {
            this.key = key; this.isDone = isDone; this.status = status; this.result = result; this.exception = exception; this.release = release;
        }

        public bool IsValid() => key != null;
        public bool IsDone => isDone();
        public AsyncOperationStatus Status => status();
        public object Result => result();
        public Exception OperationException => exception();
        public float PercentComplete => IsDone ? 1f : 0f;
        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>((Operation<T>)key);
        internal void Release() => release?.Invoke();

        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public interface IResourceProvider
    {
        string ProviderId { get; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }
        public InvalidKeyException(object key, Type type)
            : base("Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown., Key=" + key + ", Type=" + type) { Key = key; Type = type; }
    }

    public static class Addressables
    {
        static readonly List<IResourceLocator> locators = new List<IResourceLocator>();
        public static IEnumerable<IResourceLocator> ResourceLocators => locators;

        static AsyncOperationHandle<T> Fail<T>(object key) => ResourceManagement.ResourceManager.Done<T>(default, new InvalidKeyException(key, typeof(T)));

        // there is no catalogue to read: the locator list stays empty
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() =>
            ResourceManagement.ResourceManager.Done<IResourceLocator>(null, new Exception("Addressables: no content catalogue in this player"));
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => Fail<TObject>(key);
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null) =>
            ResourceManagement.ResourceManager.Done<IList<IResourceLocation>>(new List<IResourceLocation>(), null);
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => ResourceManagement.ResourceManager.Done(0L, null);
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) => Fail<object>(key);
        // nothing is cached, so clearing succeeds
        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key, bool autoReleaseHandle) => ResourceManagement.ResourceManager.Done(true, null);
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.Release();
        public static void Release(AsyncOperationHandle handle) => handle.Release();
    }
}
