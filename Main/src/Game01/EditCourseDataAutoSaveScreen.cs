/*
 * Saves one custom course to storage and adds it to, or replaces it in, the game's course list,
 * blocking inside LoadContent. It uses the same polled Event sequence as the other save screens,
 * with a 100 ms sleep between passes. Once the container is open, GetNewIndex numbers the course
 * if it has no number yet. If a file with that number exists, the file is deleted and the list
 * entry with the same number is replaced; otherwise the course is appended. On the next pass the
 * course is written as XML and the container is disposed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using BraveFen;
using System.Threading;
using System.IO;
using System.Xml.Serialization;

namespace Main.Game01
{
 /// <summary>
 /// カスタムコース情報の保存を担当
 /// 
 /// コース追加時に訪問して保存する
 /// </summary>
 class EditCourseDataAutoSaveScreen : SystemDataAutoSaveBaseScreen
 {
  /// <summary>
  /// The course to write; GetNewIndex may change its dataIndex before the file name is built.
  /// </summary>
  private EditCourseData editCourseData;

  /// <summary>
  /// コンストラクタ
  /// </summary>
  /// <param name="playerIndex"></param>
  public EditCourseDataAutoSaveScreen(PlayerIndex playerIndex, EditCourseData editCourseData, EventHandler<PlayerIndexEventArgs> eEvent)
   : base(playerIndex, eEvent)
  {
   this.editCourseData = editCourseData;
  }


  /// <summary>
  /// カスタムコース情報をストレージに保存する
  /// </summary>
  public override void LoadContent()
  {
   // セーブ実行
   while (strageRun != Event.Done)
   {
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
      // 古いセーブファイルの確認
      case Event.EndOpenContainer:
       if (strageResult.IsCompleted)
       {
        // A course that already has a number keeps it, so its old file is found and overwritten; a
        // new course gets the highest existing number plus one, so normally no file matches and it
        // is appended.
        GetNewIndex(ref editCourseData);           // 使われてないインデックスを取得する
        if (storageSaveLoadContainer.FileExists(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex)))            // 古いファイルが残っているなら削除
        {
         storageSaveLoadContainer.DeleteFile(string.Format(EditCourseData.FILE_NAME,editCourseData.dataIndex));
         strageRun = Event.SaveLoadFile;

         // Only the first entry with the same dataIndex is replaced.
         for (int i = 0; i < Program.game.editCourseDataAll.Count ; i++)               // リスト上でも置き換える
         {
          if (Program.game.editCourseDataAll[i].dataIndex == editCourseData.dataIndex)
          {
           Program.game.editCourseDataAll[i] = editCourseData;
           break;
          }
         }
        }
        else
        {
         strageRun = Event.SaveLoadFile;
         // The list changes here, one pass before the file is written in SaveLoadFile.
         Program.game.editCourseDataAll.Add(editCourseData);              // リストに追加
        }
       }
       break;
      // ファイルへシリアライズ
      case Event.SaveLoadFile:
       Stream fileStream = storageSaveLoadContainer.CreateFile(string.Format(EditCourseData.FILE_NAME, editCourseData.dataIndex));
       XmlSerializer serializer = new XmlSerializer(typeof(EditCourseData));
       serializer.Serialize(fileStream, editCourseData);
       fileStream.Close();
       storageSaveLoadContainer.Dispose();
       strageRun = Event.Done;
       break;
     }
    }
    catch
    {
     // The container is disposed here only if it is still open, because SaveLoadFile may already
     // have disposed it.
     if (storageSaveLoadContainer != null && !storageSaveLoadContainer.IsDisposed)
     {
      storageSaveLoadContainer.Dispose();
     }
     strageRun = Event.Done;              // 何らかのエラーが発生したため中止
    }
    Thread.Sleep(100);
   }
   // Resetting elapsed time keeps the game from treating the blocked time as a long frame.
   ScreenManager.Game.ResetElapsedTime();

  }
 }
}
