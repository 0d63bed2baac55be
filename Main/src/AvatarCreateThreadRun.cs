using System.Threading;        // スレッド

namespace Main
{
    /// <summary>
    /// JoinPlayerBaseScreenからのみアクセスする子スレッドのGetなどのためのクラス
    /// </summary>
    public class AvatarCreateThreadRun
    {
        /// <summary>
        /// 子スレッド
        /// </summary>
        public static void Run()
        {
            // このスレッドはハードウェアスレッド3でしか動作しません
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

            // Runs one job per cycle until UnloadContent wakes it with no threadGamer. The main
            // thread drives each cycle through threadStart, threadEnd and threadComplete.
            while (true)
            {
                // メインスレッドの開始発行待ち
                JoinPlayerBaseScreen.threadStart.WaitOne();
                // threadEnd is reset before the work starts, so a waiter cannot see the previous
                // job's signal as the end of this one.
                JoinPlayerBaseScreen.threadEnd.Reset();
                // The barrier makes sure threadGamer, as written by the main thread, is read fresh
                // after the wakeup.
                Thread.MemoryBarrier();
                JoinPlayerBaseScreen.GamerInfo gamer = JoinPlayerBaseScreen.threadGamer;
                if (gamer == null) break;

                JoinPlayerBaseScreen.AvatarCreate(gamer);

                // The done state is written before threadEnd is signalled, so a waiter woken by
                // threadEnd sees the finished state.
                gamer.syncState = JoinPlayerBaseScreen.GamerInfo.STATE.done;


                JoinPlayerBaseScreen.threadEnd.Set();
                JoinPlayerBaseScreen.threadRun = false;

                // メインスレッドの開始発行待ち(処理の完全な終了のため)
                JoinPlayerBaseScreen.threadComplete.WaitOne();
            }
        }
    }
}
