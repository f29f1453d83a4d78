/*
 * Supplies a dispose-pattern base plus static helpers that build a disposable object and dispose
 * it if its setup throws. Dispose() and the finalizer both run the private Dispose(bool), which
 * calls DisposeMembers only on explicit disposal, always calls DisposeResources, and sets Disposed
 * so later calls do nothing.
 */
namespace TELRAVIK.UpdateService.Common {

    using System;

    public abstract class AstDisposable : IDisposable {

        public static void Dispose(IDisposable disposable) {
            if (disposable != null) {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Disposes the new instance only when construction or the initializer throws, then lets
        /// the exception propagate; on success the initializer's return value goes to the caller
        /// and the instance is not disposed here.
        /// </summary>
        public static T Create<T>(Func<T, T> initializer)
            where T : class, IDisposable, new() {

            T result = null;
            T target = null;

            try {
                target = new T();

                if (initializer != null) {
                    result = initializer(target);
                }

                // Clearing target is what tells the finally block that setup succeeded and the
                // instance must stay alive.
                target = null;
            } finally {
                if (target != null) {
                    target.Dispose();
                }
            }

            return result;
        }

        public static void Create<T>(Action<T> initializer)
            where T : class, IDisposable, new() {

            Create(() => new T(), initializer);
        }

        public static void Create<T>(Func<T> constructor, Action<T> initializer)
            where T : class, IDisposable {

            RefUtils.Validate(constructor, "constructor");

            T target = null;

            try {
                target = constructor();

                if (initializer != null) {
                    initializer(target);
                }

                target = null;
            } finally {
                if (target != null) {
                    target.Dispose();
                }
            }
        }

        protected bool Disposed {
            get;
            private set;
        }

        protected AstDisposable() {
            this.Disposed = false;
        }

        ~AstDisposable() {
            this.Dispose(false);
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeResources() {
        }

        protected virtual void DisposeMembers() {
        }

        private void Dispose(bool disposing) {
            if (this.Disposed) {
                return;
            }

            // Managed members are released only on explicit Dispose, because during finalization
            // they may already have been finalized.
            if (disposing) {
                this.DisposeMembers();
            }

            this.DisposeResources();

            this.Disposed = true;
        }
    }
}
