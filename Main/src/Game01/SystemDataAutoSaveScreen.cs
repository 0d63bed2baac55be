/*
 * Writes the game's system data to one fixed file, blocking inside LoadContent with the same
 * polled Event sequence as the course save screens. Once the container is open, an existing file
 * is deleted, then Program.game.systemData is written as XML to a new file and the container is
 * disposed. A missing device, a disposed container or any exception ends the loop with no retry.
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
 /// システム情報の保存を担当
 /// 
 /// スコアーを保存するためにコンテナ抜きのイベントで積極的に起動して保存する
 /// </summary>
 class SystemDataAutoSaveScreen : SystemDataAutoSaveBaseScreen
 {

  /// <summary>
  /// コンストラクタです
  /// </summary>
  /// <param name="index"></param>
  /// <param name="eEvent"></param>
  public SystemDataAutoSaveScreen(PlayerIndex index, EventHandler<PlayerIndexEventArgs> eEvent)
   : base(index, eEvent)
  {
  }

  /// <summary>
  /// システム情報をストレージに保存する
  /// </summary>
  public override void LoadContent()
  {
   // セーブ実行
   while (strageRun != Event.Done)
   {
    // If the device is gone before the first pass, no container is opened and the loop ends at
    // once.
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
       strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);       // 入出力開始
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
        // Both branches go on to SaveLoadFile; the only difference is whether the old file is
        // deleted first.
        if (storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))            // 古いファイルが残っているなら削除
        {
         storageSaveLoadContainer.DeleteFile(SystemData.FILE_NAME);
         strageRun = Event.SaveLoadFile;
        }
        else
        {
         strageRun = Event.SaveLoadFile;
        }
       }
       break;
      // ファイルへシリアライズ
      case Event.SaveLoadFile:
       Stream fileStream = storageSaveLoadContainer.CreateFile(SystemData.FILE_NAME);
       XmlSerializer serializer = new XmlSerializer(typeof(SystemData));
       // The object written is whatever systemData holds on this pass, not a copy taken when the
       // screen was created.
       serializer.Serialize(fileStream, Program.game.systemData);
       fileStream.Close();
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
    Thread.Sleep(100);
   }
   // The game's elapsed time is reset after the blocking loop so the time spent saving is not
   // counted.
   ScreenManager.Game.ResetElapsedTime();

  }
 }
}
