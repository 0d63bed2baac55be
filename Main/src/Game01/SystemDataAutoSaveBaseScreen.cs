/*
 * Base class for screens that write save data through a storage container. It holds the state the
 * subclasses' LoadContent loops share: the current Event step, the pending asynchronous open, the
 * open container and the player index. HandleInput does not read input; when called, it raises
 * ExitEvent with the player index and then closes the screen. It also has helpers that read save
 * numbers out of file names built from EditCourseData's name parts, either to pick a new number or
 * to sort files by number.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using BraveFen;
using System.Xml.Serialization;

namespace Main.Game01
{
 /// <summary>
 /// 保存データの書き込みを担当するスクリーン・ベースクラス
 /// </summary>
 abstract class SystemDataAutoSaveBaseScreen : GameScreen
 {
  #region プロパティ変数

  /// <summary>
  /// 終了かどうか
  /// </summary>
  public bool Exit { get; set; }

  #endregion

  #region プロパティ変数

  /// <summary>
  /// 実行中のイベント
  /// </summary>
  protected Event strageRun = Event.None;

  /// <summary>
  /// ストレージデバイスアクセスの戻り値
  /// </summary>
  protected IAsyncResult strageResult;

  /// <summary>
  /// ストレージデバイス戻り値
  /// </summary>
  protected StorageContainer storageSaveLoadContainer;

  /// <summary>
  /// プレイヤー状態を識別するインデックス値
  /// </summary>
  protected PlayerIndex playerIndex;

  #endregion

  /// <summary>
  /// 終了を通知するためのイベントハンドラです
  /// </summary>
  public event EventHandler<PlayerIndexEventArgs> ExitEvent;

  /// <summary>
  /// コンストラクタ
  /// </summary>
  /// <param name="playerIndex"></param>
  /// <param name="ExitEvent"></param>
  public SystemDataAutoSaveBaseScreen(PlayerIndex playerIndex, EventHandler<PlayerIndexEventArgs> ExitEvent)
  {
   this.playerIndex = playerIndex;
   this.ExitEvent = ExitEvent;
  }

  /// <summary>
  /// スクリーン終了時に、ゲームの終了を通知する
  /// </summary>
  /// <param name="input"></param>
  public override void HandleInput(AsPad[] input)
  {
   // The handler may be null, so it is raised only when one was given.
   if (ExitEvent != null)
   {
    ExitEvent(this, new PlayerIndexEventArgs(playerIndex));
   }
   ExitScreen();
  }

  /// <summary>
  /// 使われないインデックスを取得する
  /// </summary>
  /// <param name="editCourseData"></param>
  protected void GetNewIndex(ref EditCourseData editCourseData)
  {
   // Only a negative number is replaced; a course that already has a number keeps it.
   if (editCourseData.dataIndex < 0)                                         // 初めてセーブ
   {
    // Starting from -1 means that, with no parsable file, the final increment gives 0.
    editCourseData.dataIndex = -1;

    // FILE_NAME is a format string; filling it with "*" turns it into a pattern that lists every
    // course file.
    string[] searchStr = storageSaveLoadContainer.GetFileNames(string.Format(EditCourseData.FILE_NAME, "*"));      // セーブファイルを探す
    foreach (string str in searchStr)
    {
     string numStr = str;
     // The fixed prefix FILE_NAME_L and everything from the last FILE_NAME_R onward are removed,
     // leaving only the number, for example L + "12" + R becomes "12".
     numStr = numStr.Remove(0, EditCourseData.FILE_NAME_L.Length);
     int rindex = numStr.LastIndexOf(EditCourseData.FILE_NAME_R);
     numStr = numStr.Remove(rindex);
     // A name whose middle part is not an integer is skipped.
     try
     {
      int num = Convert.ToInt32(numStr);
      if (num > editCourseData.dataIndex)
      {
       editCourseData.dataIndex = num;
      }
     }
     catch
     {
     }
    }
    // Files numbered 0, 3 and 7 give 8; gaps are never reused.
    editCourseData.dataIndex++;
   }
  }

  /// <summary>
  /// 並び替え用の比較インタフェース
  /// セーブファイル番号を指定しセーブファイル順に並び替える
  /// </summary>
  protected class NumComparer : IComparer
  {
   /// <summary>
   /// The numbers are parsed the same way as in GetNewIndex, with an unparsable one counting as 0,
   /// so files sort by number and 10 comes after 9, unlike plain string order.
   /// </summary>
   int IComparer.Compare(Object x, Object y)
   {
    string fileStrL = (string)x;
    string FileStrR = (string)y;
    int num1n = 0;
    int num2n = 0;

    string numStr1 = fileStrL;
    numStr1 = numStr1.Remove(0, EditCourseData.FILE_NAME_L.Length);
    int rindex1 = numStr1.LastIndexOf(EditCourseData.FILE_NAME_R);
    numStr1 = numStr1.Remove(rindex1);
    try
    {
     num1n = Convert.ToInt32(numStr1);
    }
    catch
    {
    }

    string numStr2 = FileStrR;
    numStr2 = numStr2.Remove(0, EditCourseData.FILE_NAME_L.Length);
    int rindex2 = numStr2.LastIndexOf(EditCourseData.FILE_NAME_R);
    numStr2 = numStr2.Remove(rindex2);
    try
    {
     num2n = Convert.ToInt32(numStr2);
    }
    catch
    {
    }

    if (num1n < num2n) return -1;
    if (num1n > num2n) return 1;
    return 0;
   }
  }

  /// <summary>
  /// セーブファイル書き込用のフラグ管理
  /// </summary>
  protected enum Event
  {
   /// <summary>
   /// The save loops move through these states in this order, and any failure jumps straight to
   /// Done.
   /// </summary>
   None = 0,                  // 未実行
   BeginOpenContainer,        // セーブファイルコンテナ・オープン
   EndOpenContainer,          // セーブファイルコンテナ・オープン終了
   SaveLoadFile,              // 書き込みファイル作成
   Done,                      // 実行終了
  };
 }
}
