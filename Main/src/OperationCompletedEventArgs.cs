/*
 * Carries the IAsyncResult of a finished asynchronous operation to event handlers, exposing it
 * through a settable property filled by the constructor.
 */
namespace Main
{
    using System;
    using Microsoft.Xna.Framework;

    class OperationCompletedEventArgs : EventArgs
    {
        private IAsyncResult asyncResult;

        public IAsyncResult AsyncResult
        {
            get { return asyncResult; }
            set { asyncResult = value; }
        }

        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
        }
    }
}
