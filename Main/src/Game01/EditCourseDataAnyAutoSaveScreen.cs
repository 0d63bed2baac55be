/*
 * Writes a chosen set of custom courses, given as indices into the game's course list, to storage,
 * and does all of the work synchronously inside LoadContent. A loop moves through the base class's
 * Event states: begin opening the container, finish opening it, then write each selected entry as
 * XML, pausing 100 ms after every pass. A missing or disconnected device, a disposed container or
 * any exception sets Done and ends the loop. An entry that has no save number yet gets one from
 * GetNewIndex before its file is written. Afterwards the game's elapsed time is reset, so the time
 * spent blocking here is not counted as game time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using BraveFen;

namespace Main.Game01
{
 /// <summary>
 /// カスタムコースデータの保存を任意のタイミングで限りセーブを行う
 /// </summary>
 class EditCourseDataAnyAutoSaveScreen : SystemDataAutoSaveBaseScreen
 {
  /// <summary>
  /// 書き込むべきインデックス
  /// </summary>
  private List<int> savedataIndex;

  /// <summary>
  /// コンストラクタ
  /// </summary>
  /// <param name="playerIndex"></param>
  /// <param name="savedataIndex"></param>
  public EditCourseDataAnyAutoSaveScreen(PlayerIndex playerIndex, List<int> savedataIndex, EventHandler<PlayerIndexEventArgs> eEvent)
   : base(playerIndex, eEvent)
  {
   // The caller's list is kept by reference, so clearing it after a save also empties it for the
   // caller.
   this.savedataIndex = savedataIndex;
  }


  /// <summary>
  /// 指定されたカスタムコースデータをストレージに保存する
  /// </summary>
  public override void LoadContent()
  {
   // セーブ実行
   while (strageRun != Event.Done)
   {
    // These checks run at the top of every pass; once Done is set, the switch matches no case and
    // the loop ends after the sleep.
    if (Program.game.storageDevice == null || !Program.game.storageDevice.IsConnected)         // ストレージが使用できない状態になっていた場合は終了
    {
     strageRun = Event.Done;
    }
    if (storageSaveLoadContainer != null && storageSaveLoadContainer.IsDisposed)               // ストレージコンテナへのアクセスが死んだ場合も終了
    {
     strageRun = Event.Done;
    }
    try
    {
     switch (strageRun)
     {
      // 開始
      case Event.None:
       strageResult = Program.game.storageDevice.BeginOpenContainer(EditCourseData.DISPLAY_NAME, null, null);       // 入出力開始
       strageRun = Event.BeginOpenContainer;
       break;
      case Event.BeginOpenContainer:                            // 入出力完了待ち
       if (strageResult.IsCompleted)
       {
        storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
        strageRun = Event.EndOpenContainer;
       }
       break;
      // 書き込みへ移行
      case Event.EndOpenContainer:
       // The result already completed in the previous state, so this step only moves the save on
       // by one pass.
       if (strageResult.IsCompleted)
       {
        strageRun = Event.SaveLoadFile;
       }
       break;
      // ファイルへシリアライズ
      case Event.SaveLoadFile:

       for (int i = 0; i < savedataIndex.Count; i++)
       {
        // A negative dataIndex marks an entry that was never saved; the updated value is stored
        // back into the list so that the file name and the serialized data both use the new
        // number.
        if (Program.game.editCourseDataAll[savedataIndex[i]].dataIndex < 0)        // セーブ番号が決まってないなら割り当てる
        {
         EditCourseData editCourseData = Program.game.editCourseDataAll[savedataIndex[i]];
         GetNewIndex(ref editCourseData);           // 使われてないインデックスを取得する
         Program.game.editCourseDataAll[savedataIndex[i]] = editCourseData;
        }
        // Any file with the same number is deleted first so that CreateFile starts a new file.
        if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex)))  // 古いファイルが残っているなら削除
        {
         storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
        }

        Stream fileStream = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, Program.game.editCourseDataAll[savedataIndex[i]].dataIndex));
        XmlSerializer serializer = new XmlSerializer(typeof(EditCourseData));
        serializer.Serialize(fileStream, Program.game.editCourseDataAll[savedataIndex[i]]);
        fileStream.Close();
       }
       // The list is cleared only after every selected entry is written; if any write throws, the
       // catch ends the loop and the indices stay in the list.
       savedataIndex.Clear();                 // セーブインデクスを初期化する
       storageSaveLoadContainer.Dispose();
       strageRun = Event.Done;
       break;
     }
    }
    catch
    {
     if (storageSaveLoadContainer != null && !storageSaveLoadContainer.IsDisposed)
     {
      storageSaveLoadContainer.Dispose();
     }
     strageRun = Event.Done;              // 何らかのエラーが発生したため中止
    }
    // A full save takes at least four passes (None, BeginOpenContainer, EndOpenContainer,
    // SaveLoadFile), so at least 400 ms of sleeping.
    Thread.Sleep(100);
   }
   ScreenManager.Game.ResetElapsedTime();

  }
 }
}
