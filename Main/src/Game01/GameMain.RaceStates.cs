#region Using Statements
using System;

#if WINDOWS_PHONE
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
#else
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endif

using BraveFen;
using DorvaBex.Main.Localization;

#endregion

namespace Main.Game01
{
	public partial class GameMain : GameScreen
	{
		void UpdateRun( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
		{
			if( Program.game.runData.runMode == RunData.RunMode.HowToPlay ) {
				if( IsActive && !otherScreenHasFocus ) {
					switch( howToPlayState ) {
						case HowToPlayState.Init:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message00_Walk );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							map.FloorListDataAllEnable();
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							for( int i = 1; i < playerNum; i++ ) {
								character[i].goalDone = true;
							}
							foreach( Enemy eni in enemy ) {
								eni.SetUngroundState();
								eni.enable = false;
							}
							map.FloorListDataRefresh();
							camera.HowToPlayCameraReset();
							break;
						case HowToPlayState.Walk:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message01_Run );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							map.FloorListDataAllEnable();
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							break;
						case HowToPlayState.Run:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message02_Crouch );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							map.FloorListDataAllEnable();
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							break;
						case HowToPlayState.Crouch:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message03_Jump );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							map.FloorListDataAllEnable();
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							break;
						case HowToPlayState.Jump:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message04_Attack );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							map.FloorListDataAllEnable();
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeState( CharacterBase.STATE.Stand );
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							character[1].goalDone = false;
							character[1].pos = new Vector3( 20, 0, 290 );
							character[1].vec = Vector3.Zero;
							character[1].ChangeState( CharacterBase.STATE.Stand );
							character[1].ChangeDominantArm( AsAvatarModel.DominantArm.Right );
							character[2].goalDone = false;
							character[2].pos = new Vector3( -20, 0, 290 );
							character[2].vec = Vector3.Zero;
							character[2].ChangeState( CharacterBase.STATE.Stand );
							character[2].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							break;
						case HowToPlayState.Attack:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message05_Caught );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeState( CharacterBase.STATE.Stand );
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							for( int i = 1; i < playerNum; i++ ) {
								character[i].goalDone = true;
							}
							foreach( Enemy eni in enemy ) {
								eni.SetUngroundState();
								eni.enable = false;
							}
							map.FloorListDataAllEnable();
							int index = (int)map.floorList[1].type;
							for( int i = 0; i < Map.floorCollision[index].block.Length; i++ ) {
								if( Map.floorCollision[index].block[i].name == "00:InstanceObjectType00" ||
										Map.floorCollision[index].block[i].name == "01:InstanceObjectType00" ||
										Map.floorCollision[index].block[i].name == "63:InstanceObjectType00" ) {
									map.floorList[1].block[i].enable = false;
								}
							}
							camera.HowToPlayCameraReset();
							break;
						case HowToPlayState.Caught:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message06_UpBreak );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeState( CharacterBase.STATE.Stand );
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							character[1].goalDone = false;
							character[1].SetFlashingEnable( false, 0 );
							character[1].pos = new Vector3( 0, 58, 290 );
							character[1].vec = Vector3.Zero;
							character[1].ChangeState( CharacterBase.STATE.Stand );
							character[1].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							map.FloorListDataAllEnable();
							camera.HowToPlayCameraReset();
							break;
						case HowToPlayState.UpBreak:
							howToPlayMessageBox = new HowToPlayDefault( Strings.HowToPlay_Game01_Message07_Hint );
							howToPlayMessageBox.Position.Y = HowToPlayMessageBoxPosY;
							howToPlayMessageBox.FadeBackBufferToBlackEnable = false;
							ScreenManager.AddScreen( howToPlayMessageBox, Program.game.currentGamer.PlayerIndex );
							howToPlayState += 1;
							character[0].goalDone = false;
							character[0].pos = new Vector3( 0, 0, 290 );
							character[0].vec = Vector3.Zero;
							character[0].ChangeState( CharacterBase.STATE.Stand );
							character[0].ChangeDominantArm( AsAvatarModel.DominantArm.Left );
							for( int i = 1; i < playerNum; i++ ) {
								character[i].goalDone = true;
							}
							foreach( Enemy eni in enemy ) {
								eni.SetUngroundState();
								eni.enable = false;
							}
							map.FloorListDataAllEnable();
							int index2 = (int)map.floorList[1].type;
							for( int i = 0; i < Map.floorCollision[index2].block.Length; i++ ) {
								if( Map.floorCollision[index2].block[i].name == "00:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "01:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "02:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "03:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "04:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "60:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "61:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "62:InstanceObjectType00" ||
										Map.floorCollision[index2].block[i].name == "63:InstanceObjectType00" ) {
									map.floorList[1].block[i].enable = false;
								}
							}
							camera.HowToPlayCameraReset();
							break;
						case HowToPlayState.Hint:
							howToPlayState += 1;
							foreach( GameScreen screen in ScreenManager.GetScreens() ) {
								screen.TransitionOffTime = TimeSpan.Zero;
							}
							FadeoutFilterScreen fadeScreen = new FadeoutFilterScreen();
							fadeScreen.Exit += ( a, b ) =>
							{
								ExitGame();
							};
							ScreenManager.AddScreen( fadeScreen, null );
							state = STATE.Exit;
							stateTime = TimeSpan.FromSeconds( 0 );
							break;
					}
				} else if( howToPlayMessageBox != null ) {
					howToPlayMessageBox.howToPlayPress = howToPlayPress;
					howToPlayMessageBox.howToPlayLStick = howToPlayLStick;
				}
			}

			gameTimeTotal += gameTime.ElapsedGameTime;
		}

		void UpdateGoal( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
		{
			bool step = true;
			foreach( Character chara in character ) {
				if( !chara.goalDone ) {
					step = false;
					break;
				}
			}
			if( step ) {
				bool change = false;
				if( networkSession != null ) {
					if( networkSession.IsHost && stateTime == TimeSpan.Zero ) {
						foreach( LocalNetworkGamer gamer in networkSession.LocalGamers ) {
							packetWriter.Write( (byte)PacketType.GameResultData );
							for( int j = 0; j < character.Length; j++ ) {
								packetWriter.Write( (short)character[j].point );
							}
							gamer.SendData( packetWriter, SendDataOptions.Reliable );
						}
					}

					if( stateTime.TotalSeconds >= 3 && networkResultFlag ) {
						change = true;
					}
				} else {
					if( stateTime.TotalSeconds >= 3 ) {
						change = true;
					}
				}

				stateTime += gameTime.ElapsedGameTime;
				if( change ) {
					state = STATE.End;
					stateTime = TimeSpan.FromSeconds( 0 );
					if( Program.game.runData.gameMode == RunData.GameMode.ScoreAttack ) {
						FilterScreen filterScreen = new FilterScreen();
						filterScreen.Exit += ( a, b ) =>
						{
							state = STATE.Result;
							stateTime = TimeSpan.FromSeconds( 0 );
							if( networkSession == null ) {
								for( int i = 0; i < character.Length; i++ ) {
									if( !character[i].com ) {
										if( ( character[i].pad.press & ( 0x00000001 << 0x00 ) ) != 0 ) {
											character[i].resultwinner = 0;
										}
										if( ( character[i].pad.press & ( 0x00000001 << 0x01 ) ) != 0 ) {
											character[i].resultwinner = 1;
										}
										if( ( character[i].pad.press & ( 0x00000001 << 0x02 ) ) != 0 ) {
											character[i].resultwinner = 2;
										}
										if( ( character[i].pad.press & ( 0x00000001 << 0x03 ) ) != 0 ) {
											character[i].resultwinner = 3;
										}
									}
								}
							} else {
								foreach( LocalNetworkGamer gamer in networkSession.LocalGamers ) {
									int gamerIndex = (int)( gamer.Tag );
									if( ( character[gamerIndex].pad.press & ( 0x00000001 << 0x00 ) ) != 0 ) {
										character[gamerIndex].resultwinner = 0;
									}
									if( ( character[gamerIndex].pad.press & ( 0x00000001 << 0x01 ) ) != 0 ) {
										character[gamerIndex].resultwinner = 1;
									}
									if( ( character[gamerIndex].pad.press & ( 0x00000001 << 0x02 ) ) != 0 ) {
										character[gamerIndex].resultwinner = 2;
									}
									if( ( character[gamerIndex].pad.press & ( 0x00000001 << 0x03 ) ) != 0 ) {
										character[gamerIndex].resultwinner = 3;
									}

									foreach( NetworkGamer gamer2 in networkSession.RemoteGamers ) {
										if( !gamer2.IsDisposed ) {
											byte type = (byte)PacketType.ResultWinnerData;
											type |= (byte)( gamerIndex << 4 );
											packetWriter.Write( type );
											packetWriter.Write( (byte)character[gamerIndex].resultwinner );
											gamer.SendData( packetWriter, SendDataOptions.Reliable, gamer2 );
										}
									}
								}
							}

							camera.position = new Vector3( 40, 100, 400 );
							camera.target = new Vector3( 40, 20, 0 );
							camera.scrollPos = Vector3.Zero;
							camera.scrollPosPrev = Vector3.Zero;
							camera.nearPlaneDistance = 1;
							camera.farPlaneDistance = 10000;
							camera.fieldOfView = 0.2f;
							for( int i = 0; i < character.Length; i++ ) {
								if( character.Length > 1 ) {
									character[i].posbef = new Vector3( 10 + 20 * i, 0, 10 );
								} else {
									character[i].posbef = new Vector3( 40, 0, 10 );
								}
								character[i].pos = character[i].posbef;
								character[i].rot.Y = 0;
								character[i].model.pos = character[i].pos;
								character[i].model.rot = character[i].rot;
								character[i].model.scale *= 0.9f;
								character[i].model.StartClip( "ResultStand" );
								character[i].model.MotionExpressionEnable = false;
								AvatarExpression exp = new AvatarExpression();
								exp.LeftEye = AvatarEye.Neutral;
								exp.LeftEyebrow = AvatarEyebrow.Neutral;
								exp.RightEye = AvatarEye.Neutral;
								exp.RightEyebrow = AvatarEyebrow.Neutral;
								exp.Mouth = AvatarMouth.Neutral;
								character[i].model.Expression = exp;
							}
							foreach( Enemy eni in enemy ) {
								eni.SetUngroundState();
								eni.model.motionModel = null;
								eni.enable = false;
							}
							for( int i = 0; i < enemy.Length / 2; i++ ) {
								enemy[i].enable = true;
								enemy[i].model.pos = enemy[i].pos = new Vector3( 10 * -( 2.5f - i ), 0, 10 + 30 * i );
								enemy[i].model.rot = enemy[i].rot = new Vector3( 0, MathHelper.ToRadians( 90 + 30 * i ), 0 );
								enemy[i].model.scale *= 0.9f;
								enemy[i].model.Animation = new AvatarAnimation( AvatarAnimationPreset.Stand0 );
							}
							for( int i = enemy.Length / 2; i < enemy.Length; i++ ) {
								enemy[i].enable = true;
								enemy[i].model.pos = enemy[i].pos = new Vector3( 80 + 10 * ( 2.5f - ( i - enemy.Length / 2 ) ), 0, 10 + 30 * ( i - enemy.Length / 2 ) );
								enemy[i].model.rot = enemy[i].rot = new Vector3( 0, MathHelper.ToRadians( -90 - 30 * ( i - enemy.Length / 2 ) ), 0 );
								enemy[i].model.scale *= 0.9f;
								enemy[i].model.Animation = new AvatarAnimation( AvatarAnimationPreset.Stand0 );
							}

							// ポストエフェクトを結果専用にする
							finalCombineEffect.Parameters["minAmbientColor"].SetValue( new Vector3( 0.3f ) );
							finalCombineEffect.Parameters["addAmbientColor"].SetValue( Vector3.Zero );
							bloom.ChangeSetting( "WeakSoft" );
							bloom.SetDepthOfField( 0, 0, 0 );

							// 勝敗順位
							characterSort.Sort( CompareCharacterPoint );

							Program.game.BGM_Play( "bgm_system" );
						};
						ScreenManager.AddScreen( filterScreen, null );
					} else if( Program.game.runData.gameMode == RunData.GameMode.TimeAttack ) {
						foreach( GameScreen screen in ScreenManager.GetScreens() ) {
							screen.TransitionOffTime = TimeSpan.Zero;
						}
						FadeoutFilterScreen fadeScreen = new FadeoutFilterScreen();
						fadeScreen.Exit += ( a, b ) =>
						{
							ExitGame();
						};
						ScreenManager.AddScreen( fadeScreen, null );
						state = STATE.Exit;
						stateTime = TimeSpan.FromSeconds( 0 );
					}
				}
			}
		}

		void UpdateResult( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
		{
			stateTime += gameTime.ElapsedGameTime;
			if( stateTime.TotalSeconds >= 2 ) {
				state = STATE.ResultBoxtusyuto;
				stateTime = TimeSpan.FromSeconds( 0 );
			}
		}
	}
}
