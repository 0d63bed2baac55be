/*
 * Gives the map its counter displays, enemy spawning for newly shown floors and the per-pass draw
 * entry point; it uses the front area fields (floorBegin, floorEnd, offsetBegin, sizeBegin)
 * together with floorList and the per-type FloorSize table. GetBlockWorldPosition and
 * FirstDrawFloorCreate walk the visible floors in order, adding per-type sizes to reach the target
 * floor, and both apply GetBlockOffsetMatrix when it reports a matrix. The time and
 * remaining-count displays are drawn digit by digit into render targets through a shader effect,
 * each digit picked from a ten-entry texture array. SetRemaining sets remainingUpdate and
 * DrawRenderCheckPoint clears it, so the counter target is redrawn only after a change. Draw sets
 * device state, then either draws the result screen or the floors, pillars and edit cursor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Main.Game01
{
	/// <summary>
	/// マップクラス
	/// </summary>
	public partial class Map
	{
		/// <summary>
		/// フロアブロックワールド座標取得
		/// </summary>
		/// <param name="floorIndex"></param>
		/// <param name="blockIndex"></param>
		/// <returns></returns>
		public Vector3 GetBlockWorldPosition(int floorIndex, int blockIndex)
		{
			// フロアブロックワールド座標
			//(スクロールを考慮済)
			Vector3 pos = Vector3.Zero;

			// フロア1枚当たりのY距離
			Vector3 floorSize = Vector3.Zero;

			// スクロールを考慮した開始座標
			Vector3 sOffset = screen.map.drawFrontArea.offsetBegin;

			// スクロールを考慮した開始フロア1枚当たりのサイズ
			// (板として見た時の縦横のサイズ)
			float sSizeBegin = screen.map.drawFrontArea.sizeBegin;

			// 板として見た時の距離計算
			for (int i = screen.map.drawFrontArea.floorBegin;
				i <= screen.map.drawFrontArea.floorEnd; i++)
			{
				// Collision data is looked up by floor type rather than by floor, so blockIndex
				// must be valid for the block list of that floor's type; if floorIndex lies
				// outside floorBegin..floorEnd, the loop finds no match and the method returns
				// Vector3.Zero.
				var floor = screen.map.floorList[i];
				FloorCollisionList floorCollisionList =
					floorCollision[(int)floor.type];

				// フロア1枚当たりのY距離を算出
				floorSize.Y = sSizeBegin * FloorSapalateHeightSize;

				// 指定フロアの場合
				if (i == floorIndex)
				{
					// ブロックに対する行列
					Matrix blockMatrix;

					// ブロックに対する行列をもらう
					bool ret = screen.map.GetBlockOffsetMatrix(floorIndex, blockIndex, out blockMatrix);

					// ブロックの元座標
					BoundingSphere srcBoundingSphere =
						floorCollisionList.block[blockIndex].boundingSphere;

					// ブロックに対する行列の情報がある場合
					if (ret == true)
					{
						// The transform writes back into the local copy's center through ref, so
						// the matrix acts on the block's local center before the floor height is
						// added; with no matrix the raw center is used.
						Vector3.Transform(ref srcBoundingSphere.Center, ref blockMatrix, out srcBoundingSphere.Center);
					}

					// フロアブロック元座標からワールド座標を算出
					// (マップ全体におけるオフセット値を考慮)
					Vector3.Add(ref floorSize, ref srcBoundingSphere.Center, out pos);

					// 繰り返し終了
					break;
				}

				// スクロールを考慮した開始フロア1枚当たりのサイズ
				// (板として見た時の縦横のサイズ)
				sOffset.Y += FloorSapalateHeightSize *
					FloorSize[(int)floor.type];
				// After each earlier floor, sSizeBegin grows by that floor's size, so the target
				// floor's Y distance is (sizeBegin + sizes of preceding visible floors) *
				// FloorSapalateHeightSize; for example sizeBegin 0, preceding sizes 2 and 3 and a
				// height factor of 10 give Y = 50. The sOffset sum does not feed into the returned
				// value.
				sSizeBegin += FloorSize[(int)floor.type];
			}

			// フロアブロックワールド座標
			return pos;
		}

		/// <summary>
		/// 初回描画用フロア作成
		/// </summary>
		/// <param name="floorIndex"></param>
		/// <param name="gameTime"></param>
		private void FirstDrawFloorCreate(int floorIndex, GameTime gameTime)
		{
			// オフセットを算出
			// フロア1枚当たりのY距離
			Vector3 offset = drawFrontArea.offsetBegin;
			// The floor's base offset is offsetBegin plus the heights of the visible floors before
			// it; when floorIndex equals floorBegin the loop does not run and offsetBegin is used
			// unchanged.
			for (int i = drawFrontArea.floorBegin; i < floorIndex; ++i)
				offset.Y += FloorSapalateHeightSize * FloorSize[(int)floorList[i].type];

			// フロアの種類取得
			int floorType = (int)floorList[floorIndex].type;

			// 敵情報を置く
			int floorEnemyIndex = 0;
			// The mesh index is also passed to GetBlockOffsetMatrix as the block index, so the
			// floor type's mesh list and block list share one numbering.
			int index;
			// Each mesh that carries enemyBirth data spawns exactly one enemy; meshes without it
			// are skipped and do not advance floorEnemyIndex.
			for (index = 0; index < floorTypeList[floorType].mesh.Length; ++index)
			{
				// メッシュ情報取得
				Map.MapModel.Mesh mesh = floorTypeList[floorType].mesh[index];

				// 敵情報を持っていない場合
				if (mesh.enemyBirth == null) continue;

				// 敵に空きを探す
				Enemy enemy = null;
				// The first disabled enemy in the pool is taken; if every enemy is enabled, the
				// one with the lowest pos.Y is reused instead (on ties the earlier one wins), and
				// in Game run mode a light and star particles are shown at its old position before
				// it moves; an empty pool skips the mesh.
				foreach (Enemy _enemy in screen.enemy)
				{
					if (!_enemy.enable)
					{
						enemy = _enemy;
						break;
					}
				}

				// 空きがなかった場合
				if (enemy == null)
				{
					// 敵が存在していない場合
					if (screen.enemy.Length <= 0) continue;

					// Y座標が最も低い敵を再利用
					{
						// 最初の敵を選択
						enemy = screen.enemy[0];

						// Y座標が最も低い敵
						foreach (Enemy _enemy in screen.enemy)
							if (_enemy.pos.Y < enemy.pos.Y)
								enemy = _enemy;

						// 雑魚戦はエフェクトを表示
						if (Program.game.runData.runMode ==
							RunData.RunMode.Game)
						{
							// 表示位置
							Vector3 pos = enemy.Pos() -
								screen.camera.scrollPos;

							// 光
							screen.AddPointLightEffect(gameTime, 1, pos, 60,
								new Vector3(1, 1, 1), 0.8f, 30);

							// エフェクト
							screen.starParticle.AddParticle(
								pos, Vector3.Zero, 30);
						}
					}
				}

				// オフセットを考慮した敵初期位置を設定
				enemy.pos = offset + mesh.enemyBirth.position;

				// ブロック情報
				Matrix blockMatrix;

				// ブロックに対する行列をもらう
				bool ret = screen.map.GetBlockOffsetMatrix(floorIndex, index, out blockMatrix);
			
				// ブロックに対する行列の情報がある場合
				if (ret == true)
				{
					// Here the matrix is applied to the position that already includes the floor
					// offset, unlike GetBlockWorldPosition, where it acts on the local center
					// first.
					Vector3.Transform(ref enemy.pos, ref blockMatrix, out enemy.pos);
				}

				// 座標設定
				enemy.SetPos(enemy.pos);
				// vec is cleared so a reused enemy does not keep its previous value.
				enemy.vec = Vector3.Zero;

				// 支配する腕の情報を設定
				enemy.ChangeDominantArm(mesh.enemyBirth.dominantArm);

				// 接地情報設定
				enemy.SetGroundState();

				// 有効化
				enemy.enable = true;
				// enableTime restarts at zero, so a reused enemy's timer begins again.
				enemy.enableTime = TimeSpan.Zero;

				// ゲームデータ
				{
					// フロア情報
					enemy.mapFloorIndex = floorIndex;
					// The post-increment numbers spawned enemies 0, 1, 2 within the floor; because
					// skipped meshes are not counted, this index can differ from the mesh index.
					enemy.mapFloorEnemyIndex = floorEnemyIndex++;
				}
			}
		}



		/// <summary>
		/// テレビドローン時間描画シェーダ
		/// </summary>
		/// <param name="time"></param>
		public void DrawRenderTime(TimeSpan time)
		{
			// nullでは無いか
			if (timeRT == null || time_normRT == null) return;

			// 不透明描画
			Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;

			// デプステストを行わない
			Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;

			// 反時計回りの面をカリング
			Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

			// サンプラの設定
			for (int i = 0; i < 16; ++i)
			{
				// All 16 sampler slots are set to clamped sampling and their textures unbound, so
				// no texture from an earlier pass is still bound while drawing into the counter
				// render targets.
				Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
				Program.game.GraphicsDevice.Textures[i] = null;
			}

			// 描画位置設定
			Program.game.GraphicsDevice.SetRenderTargets(renderTimeBindings);

			// レンダーステート
			renderTimeEffect.CurrentTechnique = renderTimeEffect.Techniques["Clear"];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(timeSepalateTexture);
			// The Clear technique is drawn over the whole timeRT area with the separator texture,
			// resetting the target before the separators and digits are drawn on top.
			renderTimeEffect.Parameters["NormalMap"].SetValue(timeSepalateNormTexture);

			// 描画位置表示
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);

			// 書き込む対象をクリア
			Program.game.spriteBatch.Draw(timeSepalateTexture, new Rectangle(0, 0,
				timeRT.Width, timeRT.Height), Color.White);
			// _time below counts total minutes (hours times 60 plus minutes); whole days are not
			// included.
			Program.game.spriteBatch.End();

			// 時間
			int _time = time.Minutes + time.Hours * 60;

			// 文字の間隔
			int way = 2;

			// テレビドローン画像幅
			int texW = timeSepalateTexture.Width / 8;

			// 時間画像
			int sepalateW = 28;

			// 仕切り画像描画
			renderTimeEffect.CurrentTechnique = renderTimeEffect.Techniques["Render"];
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// The first separator sits at sepalateW*2 + texW/2, where texW is one eighth of the
			// separator texture width; for a 224-pixel texture texW is 28, so x = 56 + 14 = 70.
			Program.game.spriteBatch.Draw(timeSepalateTexture, new Rectangle(sepalateW * 2 + texW / 2, (timeRT.Height - timeSepalateTexture.Height) / 2, sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// 仕切り画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(timeSepalate2Texture);
			renderTimeEffect.Parameters["NormalMap"].SetValue(timeSepalate2NormTexture);

			// 仕切り画像描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// The second separator sits at sepalateW*5 - texW/2; with texW 28 that is 140 - 14 =
			// 126, between the seconds and the millisecond digits.
			Program.game.spriteBatch.Draw(timeSepalate2Texture, new Rectangle(sepalateW * 5 - texW / 2, (timeRT.Height - timeSepalateTexture.Height) / 2, sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// 時間画像
			int num;

			// 時間表示可能桁数
			if (_time <= 99)
			{
				// Up to 99 minutes the tens digit is _time / 10, so 75 minutes gives 7; above 99
				// this and every later digit is forced to 9, capping the display at 99:99.999.
				num = _time / 10;
			}
			else
			{
				num = 9;
			}

			// 10の位描画
			Texture2D texture1 = timeTexture[num];
			// timeTexture and timeNormTexture are indexed by a single digit, so each needs entries
			// 0 through 9.
			Texture2D textureNorm1 = timeNormTexture[num];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(texture1);
			renderTimeEffect.Parameters["NormalMap"].SetValue(textureNorm1);

			// 10の位描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// Each digit gets its own Begin/End because the Texture and NormalMap parameters are
			// shared by the effect; ending the batch draws with the current values before they are
			// changed for the next digit. The y value centers on the digit texture's height, while
			// the drawn height is the separator texture's height.
			Program.game.spriteBatch.Draw(texture1, new Rectangle(
				texW + way, (timeRT.Height - texture1.Height) / 2,
				sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// 1の位の時間取得
			num = _time % 10;

			// 時間表示可能桁数
			if (_time > 99)
			{
				num = 9;
			}

			// 1の位描画
			Texture2D texture2 = timeTexture[num];
			Texture2D textureNorm2 = timeNormTexture[num];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(texture2);
			renderTimeEffect.Parameters["NormalMap"].SetValue(textureNorm2);

			// 1の位描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// The minutes ones digit sits one sepalateW to the right of the tens digit.
			Program.game.spriteBatch.Draw(texture2, new Rectangle(
				sepalateW + texW + way, (timeRT.Height - texture2.Height) / 2,
				sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// 秒の10の位
			num = time.Seconds / 10;

			// 時間表示可能桁数
			if (_time > 99)
			{
				num = 9;
			}

			// 秒の7segののエフェクト追加
			Texture2D texture3 = timeTexture[num];
			Texture2D textureNorm3 = timeNormTexture[num];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(texture3);
			renderTimeEffect.Parameters["NormalMap"].SetValue(textureNorm3);

			// 秒の10の位描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// Seconds digits start at sepalateW*3; time.Seconds is 0 to 59, so the tens digit is 0
			// to 5 unless the cap forces 9.
			Program.game.spriteBatch.Draw(texture3, new Rectangle(
				sepalateW * 3 + way, (timeRT.Height - texture3.Height) / 2,
				sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// 秒の1の位
			num = time.Seconds % 10;

			// 時間表示可能桁数
			if (_time > 99)
			{
				num = 9;
			}

			// 秒の1の位の7segののエフェクト追加
			Texture2D texture4 = timeTexture[num];
			Texture2D textureNorm4 = timeNormTexture[num];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(texture4);
			renderTimeEffect.Parameters["NormalMap"].SetValue(textureNorm4);

			// 秒の1の位描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// The seconds ones digit follows one sepalateW to the right of the seconds tens digit.
			Program.game.spriteBatch.Draw(texture4, new Rectangle(
				sepalateW * 4 + way, (timeRT.Height - texture4.Height) / 2,
				sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// ミリ秒の100の位
			num = time.Milliseconds / 100;

			// 時間表示可能桁数
			if (_time > 99)
			{
				num = 9;
			}

			// ミリ秒の100の位のエフェクト追加
			Texture2D texture5 = timeTexture[num];
			Texture2D textureNorm5 = timeNormTexture[num];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(texture5);
			renderTimeEffect.Parameters["NormalMap"].SetValue(textureNorm5);

			// ミリ秒の100の位描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// The millisecond digits are shifted left by a full texW; with Milliseconds 0 to 999,
			// 437 ms yields 4, then (437 % 100) / 10 = 3, then 7.
			Program.game.spriteBatch.Draw(texture5, new Rectangle(
				sepalateW * 6 - texW + way, (timeRT.Height - texture5.Height) / 2,
				sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// ミリ秒の10の位
			num = (time.Milliseconds % 100) / 10;

			// 時間表示可能桁数
			if (_time > 99)
			{
				num = 9;
			}

			// ミリ秒の10の位のエフェクト追加
			Texture2D texture6 = timeTexture[num];
			Texture2D textureNorm6 = timeNormTexture[num];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(texture6);
			renderTimeEffect.Parameters["NormalMap"].SetValue(textureNorm6);

			// ミリ秒の10の位描画

			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// The millisecond tens digit sits one sepalateW to the right of the hundreds digit.
			Program.game.spriteBatch.Draw(texture6, new Rectangle(
				sepalateW * 7 - texW + way, (timeRT.Height - texture6.Height) / 2,
				sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// ミリ秒の1の位
			num = time.Milliseconds % 10;

			// 時間表示可能桁数
			if (_time > 99)
			{
				num = 9;
			}

			// ミリ秒の1の位のエフェクト追加
			Texture2D texture7 = timeTexture[num];
			Texture2D textureNorm7 = timeNormTexture[num];

			// 時間画像を元画像に設定
			renderTimeEffect.Parameters["Texture"].SetValue(texture7);
			renderTimeEffect.Parameters["NormalMap"].SetValue(textureNorm7);

			// ミリ秒の1の位描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderTimeEffect);
			// The millisecond ones digit is the last slot, at sepalateW*8 - texW + way.
			Program.game.spriteBatch.Draw(texture7, new Rectangle(
				sepalateW * 8 - texW + way, (timeRT.Height - texture7.Height) / 2,
				sepalateW, timeSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();
		}

		/// <summary>
		/// 残り数設定
		/// </summary>
		/// <param name="remainingNum"></param>
		public void SetRemaining(int remainingNum)
		{
			// 変更がない場合
			if (this.remainingNum >= remainingNum &&
				remainingTotal == floorCapacityLength) return;

			// 更新
			remainingUpdate = true;
			// The early return above fires only when the new count is not greater than the stored
			// one and the total still matches floorCapacityLength; for example stored 5, new 3 and
			// the same total is ignored, while stored 3, new 5, or any total change, marks a
			// redraw.
			this.remainingNum = remainingNum;
			remainingTotal = floorCapacityLength;
		}

		/// <summary>
		/// チェックポイントシェーダ
		/// </summary>
		public void DrawRenderCheckPoint()
		{
			// Textureが作成されていない場合
			if (remainingRT == null || remaining_normRT == null) return;

			// 更新状態: 通常
			if (remainingUpdate == false) return;
			// If the render targets are missing, the method returns while the flag is still set;
			// once past that check the flag is cleared before drawing, so each change from
			// SetRemaining produces one redraw.
			remainingUpdate = false;

			// 不透明描画
			Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;

			// デプステストを行わない
			Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.None;

			// 反時計回りの面をカリング
			Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

			// サンプラの設定
			for (int i = 0; i < 16; ++i)
			{
				Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
				Program.game.GraphicsDevice.Textures[i] = null;
			}

			// 描画位置設定
			Program.game.GraphicsDevice.SetRenderTargets(renderRemainingBindings);

			// レンダーステート
			renderRemainingEffect.CurrentTechnique = renderRemainingEffect.Techniques["Clear"];

			// 残り数画像を元画像に設定
			renderRemainingEffect.Parameters["Texture"].SetValue(remainingSepalateTexture);
			renderRemainingEffect.Parameters["NormalMap"].SetValue(remainingSepalateNormTexture);

			// 描画位置表示
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);

			// 書き込む対象をクリア
			Program.game.spriteBatch.Draw(remainingSepalateTexture, new Rectangle(0, 0,
				remainingRT.Width, remainingRT.Height), Color.White);
			Program.game.spriteBatch.End();

			// 3桁かどうか
			bool upTruple = remainingNum / 100 > 0;
			// A value counts as three digits when dividing by 100 gives more than zero; way is 10
			// unless the total has three digits, pushing the remaining count 10 pixels left and
			// the total 10 pixels right of the separator.
			bool totalTruple = remainingTotal / 100 > 0;

			// 文字の左右にずらす量
			int way = totalTruple == true ? 0 : 10;

			// 文字画像幅
			int texW = 28;

			// 仕切り画像を元画像に設定
			renderRemainingEffect.CurrentTechnique = renderRemainingEffect.Techniques["Render"];

			// 仕切り画像描画
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);
			// The separator takes the center slot at (width - texW) / 2; remaining-count digits
			// fill slots to its left and total digits slots to its right, each texW wide.
			Program.game.spriteBatch.Draw(remainingSepalateTexture, new Rectangle(
				(remainingRT.Width - texW) / 2, (remainingRT.Height - remainingSepalateTexture.Height) / 2,
				texW, remainingSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// 百の位
			int num = remainingNum / 100;

			// 残り数画像描画
			if (upTruple == true)
			{
				// 百の位描画
				Texture2D texture = remainingTexture[num];
				Texture2D textureNorm = remainingNormTexture[num];

				// 残り数画像を元画像に設定
				renderRemainingEffect.Parameters["Texture"].SetValue(texture);
				renderRemainingEffect.Parameters["NormalMap"].SetValue(textureNorm);

				// 百の位残り数設定
				Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);
				// The hundreds digit of the remaining count goes three slots left of the separator
				// and is drawn only for values of 100 or more.
				Program.game.spriteBatch.Draw(texture, new Rectangle(-way +
					(remainingRT.Width - texW) / 2 - (texW * 3), (remainingRT.Height - texture.Height) / 2,
					texW, remainingSepalateTexture.Height), Color.White);
				Program.game.spriteBatch.End();
			}

			// 十の位
			num = (remainingNum % 100) / 10;

			// 残り数画像描画
			if (upTruple == true || num > 0)
			{
				// 十の位描画
				Texture2D texture = remainingTexture[num];
				// This branch is reached when a hundreds digit was drawn or the tens digit is
				// nonzero, so leading zeros are dropped: 7 shows as "7", 105 as "105".
				Texture2D textureNorm = remainingNormTexture[num];

				// 残り数画像を元画像に設定
				renderRemainingEffect.Parameters["Texture"].SetValue(texture);
				renderRemainingEffect.Parameters["NormalMap"].SetValue(textureNorm);

				// 十の位残り数設定
				Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);
				Program.game.spriteBatch.Draw(texture, new Rectangle(-way +
					(remainingRT.Width - texW) / 2 - (texW * 2), (remainingRT.Height - texture.Height) / 2,
					texW, remainingSepalateTexture.Height), Color.White);
				Program.game.spriteBatch.End();
			}

			// 一
			num = remainingNum % 10;

			// 残り数画像を元画像に設定
			Texture2D texture1 = remainingTexture[num];
			// The ones digit is always drawn, in the slot directly left of the separator, so a
			// count of zero still shows "0".
			Texture2D textureNorm1 = remainingNormTexture[num];

			// 残り数画像を元画像に設定
			renderRemainingEffect.Parameters["Texture"].SetValue(texture1);
			renderRemainingEffect.Parameters["NormalMap"].SetValue(textureNorm1);

			// 一の位残り数設定
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);
			Program.game.spriteBatch.Draw(texture1, new Rectangle(-way +
				(remainingRT.Width - texW) / 2 - texW, (remainingRT.Height - texture1.Height) / 2,
				texW, remainingSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();

			// 百の位
			num = remainingTotal / 100;

			// 残り数画像描画
			if (totalTruple == true)
			{
				// 百の位描画
				Texture2D texture = remainingTexture[num];
				// The total's hundreds digit, when present, sits directly right of the separator.
				Texture2D textureNorm = remainingNormTexture[num];

				// 残り数画像を元画像に設定
				renderRemainingEffect.Parameters["Texture"].SetValue(texture);
				renderRemainingEffect.Parameters["NormalMap"].SetValue(textureNorm);

				// 百の位残り数設定
				Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);
				Program.game.spriteBatch.Draw(texture, new Rectangle(way +
					(remainingRT.Width - texW) / 2 + texW, (remainingRT.Height - texture.Height) / 2,
					texW, remainingSepalateTexture.Height), Color.White);
				Program.game.spriteBatch.End();
			}

			// 十の位
			num = (remainingTotal % 100) / 10;

			// 残り数画像描画
			if (totalTruple == true || num > 0)
			{
				// 十の位描画
				Texture2D texture = remainingTexture[num];
				// The total's tens digit follows the same leading-zero rule as the remaining
				// count.
				Texture2D textureNorm = remainingNormTexture[num];

				// 残り数画像を元画像に設定
				renderRemainingEffect.Parameters["Texture"].SetValue(texture);
				renderRemainingEffect.Parameters["NormalMap"].SetValue(textureNorm);

				// 十の位残り数設定
				Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);
				// The tens slot moves right by one when a hundreds digit precedes it; a total of
				// 12 puts the tens digit at center + texW and the ones digit at center + 2*texW.
				Program.game.spriteBatch.Draw(texture, new Rectangle(way +
					(remainingRT.Width - texW) / 2 + (texW * (totalTruple ? 2 : 1)), (remainingRT.Height - texture.Height) / 2,
					texW, remainingSepalateTexture.Height), Color.White);
				Program.game.spriteBatch.End();
			}

			// 一の位残り数取得
			num = remainingTotal % 10;

			// 残り数画像を元画像に設定
			Texture2D texture5 = remainingTexture[num];
			Texture2D textureNorm5 = remainingNormTexture[num];

			// 残り数画像を元画像に設定
			renderRemainingEffect.Parameters["Texture"].SetValue(texture5);
			renderRemainingEffect.Parameters["NormalMap"].SetValue(textureNorm5);

			// 一の位残り数設定
			Program.game.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, renderRemainingEffect);
			// The ones digit of the total is always drawn, in slot 3 for three-digit totals and
			// slot 2 otherwise.
			Program.game.spriteBatch.Draw(texture5, new Rectangle(way +
				(remainingRT.Width - texW) / 2 + (texW * (totalTruple ? 3 : 2)), (remainingRT.Height - texture5.Height) / 2,
				texW, remainingSepalateTexture.Height), Color.White);
			Program.game.spriteBatch.End();
		}

		/// <summary>
		/// 描画
		/// </summary>
		/// <param name="gameTime"></param>
		/// <param name="pass"></param>
		public void Draw(GameTime gameTime, int pass)
		{
			// 不透明描画
			Program.game.graphics.GraphicsDevice.BlendState = BlendState.Opaque;

			// デプステストを行う
			Program.game.graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

			// 反時計回りの面をカリング
			Program.game.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

			// サンプラの設定
			for (int i = 0; i < 16; ++i)
			{
				// Unlike the counter renders, the 3D pass samples with wrapping, and every slot's
				// texture is unbound first.
				Program.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearWrap;
				Program.game.GraphicsDevice.Textures[i] = null;
			}

			// ゲームの状態
			switch (screen.state)
			{
				// クリア時
				case >= GameMain.STATE.Result:
					// The relational pattern compares by the enum's order, so Result and every
					// state declared after it draw the result screen instead of the map.
					DrawResult(gameTime, pass);
					break;

				default:

					// パス0の場合
					if (pass == 0)
					{
						// ビュー変換
						Matrix view = screen.camera.ViewMatrix();

						// 射影変換
						Matrix projection = screen.camera.ProjectionMatrix();

						// フロアのエフェクトのパラメータ設定
						for (int i = 0; i < floorMaterial.model.model.Meshes.Count; ++i)
						{
							// フロアのエフェクト設定
							for (int j = 0; j < floorMaterial.model.model.Meshes[i].Effects.Count; ++j)
							{
								// View, projection and depth-of-field values are pushed only in
								// pass 0, and later passes use the values already set. Mesh index
								// i addresses both the model's Meshes and floorMaterial.mesh, so
								// the two lists must line up in count and order.
								floorMaterial.mesh[i].effect[j].View.SetValue(view);
								floorMaterial.mesh[i].effect[j].Projection.SetValue(projection);
								floorMaterial.mesh[i].effect[j].FocalPlane.SetValue(screen.bloom.FocalPlane);
								floorMaterial.mesh[i].effect[j].HyperFocalDistance.SetValue(screen.bloom.HyperFocalDistance);
							}
						}
					}

					// 床板
					DrawFront(gameTime, pass);

					// 柱描画
					// (フロアの枠もここで描画)
					DrawPillar(gameTime, pass);

					// エディット用カーソル
					DrawEditCursor(gameTime, pass);
					// The floor is drawn first, then pillars and floor frames, then the edit
					// cursor, all under the depth-tested state set above.
					break;
			}
		}
	}
}
