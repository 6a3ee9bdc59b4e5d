// Stand-in of Unity's Addressables package: UnityEngine.AddressableAssets (Addressables, InvalidKeyException,
// ResourceLocators.IResourceLocator) and UnityEngine.ResourceManagement (ResourceManager, AsyncOperations.AsyncOperationHandle<T>
// and AsyncOperationStatus, ResourceProviders.IResourceProvider). The player has no content catalogue and downloads nothing:
// initialising and every load fail at once; the handle completes with Status Failed, Result default and an exception,
// and fires Completed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        internal ResourceManager() { }
        internal static AsyncOperationHandle<T> Done<T>(T result, Exception error)
        {
            if (error != null) Debug.LogError(error.Message);
            return new AsyncOperationHandle<T>(new Operation<T> { Result = result, OperationException = error, Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed, IsDone = true });
        }
    }

    // the operation behind a handle
    internal sealed class Operation<T>
    {
        internal T Result;
        internal AsyncOperationStatus Status;
        internal Exception OperationException;
        internal bool IsDone;
        internal Action<AsyncOperationHandle<T>> completed;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // a handle can be yielded in a coroutine: as an IEnumerator it has no step left once the operation is done
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly Operation<TObject> op;
        internal AsyncOperationHandle(Operation<TObject> op) { this.op = op; }

        public bool IsDone => op.IsDone;
        public AsyncOperationStatus Status => op.Status;
        public TObject Result => op.Result;
        public Exception OperationException => op.OperationException;

        // a callback added to a finished operation is called at once
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            // Unlike Unity, which calls a handler added to a finished operation on the next
            // update, this stub calls it at once, before the add returns.
            add { if (op.IsDone) value(this); else op.completed += value; }
            remove { op.completed -= value; }
        }

        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    // the game imports the namespace and uses nothing in it
    public interface IResourceProvider { }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.AddressableAssets.ResourceLocators;
    using UnityEngine.ResourceManagement;

    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }
        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + ", Type=" + type) { Key = key; Type = type; }
    }

    public static class Addressables
    {
        // there is no catalogue to read
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle) =>
            ResourceManager.Done<IResourceLocator>(null, new Exception("Addressables: there is no content catalogue in this player"));
        // nothing is held, so there is nothing to release
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => ResourceManager.Done<TObject>(default, new InvalidKeyException(key, typeof(TObject)));
        // nothing is cached, so there is nothing to clear
        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key, bool autoReleaseHandle) => ResourceManager.Done(true, null);
    }
}
