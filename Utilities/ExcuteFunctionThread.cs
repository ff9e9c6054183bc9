/*
 * Runs a caller-supplied callback once on a background thread. The parameter is fixed in the
 * constructor, and ExcuteFunctionCallback must be set before Start. If either is null when the
 * thread runs, the thread ends without calling anything.
 */
using System.Threading;

namespace Utilities
{
    public class ExcuteFunctionThread
    {
        public delegate void ExcuteFunctionType(object excuteFunctionParameter);
        public ExcuteFunctionType ExcuteFunctionCallback = null;
        
        public Thread mWorkerThread;

        public object mExcuteFunctionParameter;
        public ExcuteFunctionThread(object excuteFunctionParameter)
        {
            mExcuteFunctionParameter = excuteFunctionParameter;
        }

        private void ThreadEntry()
        {
            if (ExcuteFunctionCallback != null && mExcuteFunctionParameter != null)
            {
                ExcuteFunctionCallback(mExcuteFunctionParameter);
            }
        }

        public void Start()
        {
            mWorkerThread = new Thread(new ThreadStart(ThreadEntry));
            // As a background thread it does not keep the process alive once all foreground
            // threads have ended.
            mWorkerThread.IsBackground = true;
            mWorkerThread.Start();
        }
    }
}
