/*
 * Computes per-cell light colors for the chunks around the camera on a background task and applies
 * them on the main thread. Each LateUpdate gathers the visible chunks plus a one-chunk margin and
 * raises lightRequisites. The worker then resets those chunks, spreads ambient, artificial and
 * independent lights cell by cell, optionally averages, computes final colors and raises
 * lightCalculated. A later LateUpdate applies the colors, clears the list and lowers both flags.
 * The two volatile flags are the only handoff, so the chunk list belongs to the main thread
 * between passes and to the worker during one.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightingManager : MonoBehaviour
	{
		/// <summary>
		/// Gates the AverageColors stage of each pass; when false that stage is skipped for every
		/// chunk.
		/// </summary>
		public bool calculateAverageColors;
		public Color ambientLightColor = Color.white;
		public float ambientLightMaxDistance = 15f;
		/// <summary>
		/// Filled by GetChunks on the main thread, read by the worker during a pass, and cleared
		/// only after ApplyFinalColors, so it must not be touched while lightRequisites is true and
		/// lightCalculated is false.
		/// </summary>
		private List<Chunk> chunks;

		/// <summary>
		/// Raised by the worker when a pass is done; lowered by LateUpdate after applying, which
		/// lets the next pass start.
		/// </summary>
		private volatile bool lightCalculated;
		/// <summary>
		/// Raised by LateUpdate once chunks are gathered and independent light positions updated;
		/// the worker starts a pass only while this is true and lightCalculated is false.
		/// </summary>
		private volatile bool lightRequisites;

		private bool needUpdateAmbient = true;
		private bool needUpdateArtificial = true;
		/// <summary>
		/// Handle of the worker loop; Stop waits on it after raising quitting.
		/// </summary>
		private U3D.Threading.Tasks.Task threadTask;

		///<summary>
		///	Choice to quit the game
		///</summary>
		private volatile bool quitting;

		private float timer;

		public void MarkNeedUpdateAmbient()
			{
				this.needUpdateAmbient = true;
			}

		public void MarkneedUpdateArtificial()
			{
				this.needUpdateArtificial = true;
			}

		/// <summary>
		/// Shortcut to the shared Planet.Instance, used for chunk and block lookups here and on the
		/// worker thread.
		/// </summary>
		public Planet Planet
			{
				get { return Planet.Instance; }
			}

		/// <summary>
		/// Last LightingManager whose Awake ran; read through Instance and isActive.
		/// </summary>
		private static LightingManager instance;

		private void Awake()
				{
					instance = this;
				}

		// Use this for initialization
		private void Start()
			{
				// Created before the worker starts; it stays empty until the first LateUpdate
				// gathers chunks.
				chunks = new List<Chunk>();
				StartAmbientLightThread();
			}

		/// <summary>
		/// Main-thread half of the handshake; nothing runs in the map editor unless its
		/// calculateLighting switch is on.
		/// </summary>
		private void LateUpdate()
			{
				if (SceneDefinitions.Instance.inMapEditor == false ||
				    (SceneDefinitions.Instance.inMapEditor && MapEditor.MapEditorManager.Instance.calculateLighting))
					{
						// Gathering runs only when no pass is pending, so the list is never
						// refilled while the worker is reading it.
						if (lightRequisites == false)
							{
								GetChunks();

								UpdateIndependentLightPos();

								// Set after the list is filled; a volatile write keeps the list
								// writes visible to the worker before it sees the flag. If
								// GetChunks returned early the pass runs over an empty list.
								lightRequisites = true;
							}
						if (lightCalculated)
							{
								// Applying happens here rather than on the worker, which only
								// computes the colors.
								ApplyFinalColors();
								chunks.Clear();
								// lightRequisites is lowered before lightCalculated so the worker,
								// which needs lightRequisites true, cannot start a new pass on the
								// just-cleared list.
								lightRequisites = false;
								lightCalculated = false;
							}
					}
			}

		/// <summary>
		/// Runs one endless loop on a U3D task that polls the flags without sleeping and runs a
		/// full pass whenever the main thread has gathered chunks and the last result was consumed.
		/// </summary>
		private void StartAmbientLightThread()
			{
				threadTask = U3D.Threading.Tasks.Task.Run(delegate
					{
						while (true)
							{
								// Checked only between passes, so a pass in progress always
								// finishes before the loop exits.
								if (quitting)
									{
										return;
									}

								if (lightRequisites && !lightCalculated)
									{
										// Stage order matters: reset first, then ambient,
										// artificial and independent lights, since the artificial
										// and independent passes keep the brighter of their value
										// and what the cell already holds.
										ResetLighting();
										PropagateAmbientLight();
										PropagateArtificialLight();
										PropagateIndependentLight();
										AverageColors();
										CalculateFinalColors();

										// Signals LateUpdate; no further pass runs until
										// LateUpdate lowers both flags.
										lightCalculated = true;
									}
							}
					});
			}

		public void OnApplicationQuit()
			{
				// Only asks the worker to exit; unlike Stop it does not wait for it.
				quitting = true;
			}

		public void Stop()
			{
				quitting = true;
				// Blocks the caller until the worker notices quitting, which can take up to one
				// full pass.
				threadTask.Wait();
			}

		/// <summary>
		/// Runs every stage, gathering and applying included, in one call on the caller's thread;
		/// it uses the same chunk list as the worker, so a worker pass must not be running at the
		/// same time.
		/// </summary>
		private void CalculateLighting()
			{
				GetChunks();
				ResetLighting();
				PropagateAmbientLight();
				PropagateArtificialLight();
				PropagateIndependentLight();
				AverageColors();
				CalculateFinalColors();
				ApplyFinalColors();
				chunks.Clear();
			}

		/// <summary>
		/// Adds to chunks every loaded chunk in the rectangle spanned by the chunks under the
		/// camera's bottom-left and top-right viewport corners, widened by one chunk on each side.
		/// </summary>
		private void GetChunks()
			{
				var bottomLeftChunk = Planet.GetChunkBlock(Camera.main.ViewportToWorldPoint(Vector3.zero)).chunk;
				var topRightChunk = Planet.GetChunkBlock(Camera.main.ViewportToWorldPoint(Vector2.one)).chunk;
				// If either corner is outside any chunk nothing is added.
				if (topRightChunk == null || bottomLeftChunk == null)
					{
						return;
					}
				var from = bottomLeftChunk.ChunkId.x - 1;
				var to = topRightChunk.ChunkId.x + 1;
				// Horizontal wrap: when the left corner's chunk has a higher x than the right one,
				// from is moved into negatives. Example with 32 chunks across: corners at 31 and 1
				// give from 30 and to 2; from becomes -2 and x runs -2..2, mapped below to 30, 31,
				// 0, 1, 2.
				if (from > to)
					{
						from -= Planet.Instance.regionSize/Chunk.size;
					}
				for (var y = bottomLeftChunk.ChunkId.y - 1; y <= (topRightChunk.ChunkId.y + 1); y++)
					{
						for (var x = from; x <= to; x++)
							{
								var realX = x;
								// Also covers the margin at x 0: with 32 across, -1 becomes 31.
								// Only the low end is wrapped; x at or past the width is passed to
								// GetChunk unchanged.
								if (realX < 0)
									{
										realX = Planet.Instance.regionSize/Chunk.size + realX;
									}
								// Chunks that GetChunk does not return are skipped, so the list
								// may hold fewer than the rectangle's cells.
								var chunk = Planet.GetChunk(realX, y);
								if (chunk != null)
									{
										chunks.Add(chunk);
									}
							}
					}
			}

		private void CalculateFinalColors()
			{
				for (var i = 0; i < chunks.Count; i++)
					{
						chunks[i].CalculateFinalColors();
					}
			}

		private void ApplyFinalColors()
			{
				for (var i = 0; i < chunks.Count; i++)
					{
						chunks[i].ApplyFinalColors();
					}
			}

		private void AverageColors()
			{
				if (calculateAverageColors)
					{
						for (var i = 0; i < chunks.Count; i++)
							{
								chunks[i].AverageColors();
							}
					}
			}

		private void ResetLighting()
			{
				for (var i = 0; i < chunks.Count; i++)
					{
						chunks[i].ResetLighting();
					}
			}

		/// <summary>
		/// Each ambient light starts four arms one cell off its position, so its own cell is not
		/// lit here; ApplyAmbientColors runs per chunk only after every ambient light of every
		/// gathered chunk has spread.
		/// </summary>
		private void PropagateAmbientLight()
			{
				for (var i = 0; i < chunks.Count; i++)
					{
						foreach (var ambi in chunks[i].ambientLightRegistry)
							{
								AmbientLight light = ambi.Value;
								// Position is truncated to whole cell indices relative to the
								// light's own chunk.
								AmbientLightPropagation((int) light.Position.x, (int) light.Position.y + 1, light,
									light.MaxDistance, 0f, 0, LightDirection.Up, LightDirection.None, LightDirection.Up);
								AmbientLightPropagation((int) light.Position.x - 1, (int) light.Position.y, light,
									light.MaxDistance, 0f, 0, LightDirection.Left, LightDirection.None, LightDirection.Left);
								AmbientLightPropagation((int) light.Position.x + 1, (int) light.Position.y, light,
									light.MaxDistance, 0f, 0, LightDirection.Right, LightDirection.None, LightDirection.Right);
								AmbientLightPropagation((int) light.Position.x, (int) light.Position.y - 1, light,
									light.MaxDistance, 0f, 0, LightDirection.Down, LightDirection.None, LightDirection.Down);
							}
					}
				for (var i = 0; i < chunks.Count; i++)
					{
						chunks[i].ApplyAmbientColors();
					}
			}

		/// <summary>
		/// Each registered light of each gathered chunk is spread once from its own cell and once
		/// along each of the four arms, all with the same range.
		/// </summary>
		private void PropagateArtificialLight()
			{
				for (int i = 0, l = chunks.Count; i < l; i++)
					{
						for (var j = 0; j < chunks[i].lightRegistry.Count; j++)
							{
								var light = chunks[i].lightRegistry[j];
								float distance;
								if (light.Type == LightType.Flicker)
									{
										// Flicker lights get a range from Utils.RandomPerlinThread
										// given MinFlicker and MaxDistance, recomputed every pass;
										// other types use MaxDistance.
										distance = Utils.RandomPerlinThread(light.MinFlicker, light.MaxDistance, 3f);
									}
								else
									{
										distance = light.MaxDistance;
									}


								// Origin None matches no steering case, so this call lights only
								// the light's own cell.
								ArtificialLightPropagation(light.chunkPosX, light.chunkPosY, light, distance, 0f, 0, LightDirection.None,
									LightDirection.None, LightDirection.None);

								ArtificialLightPropagation(light.chunkPosX, light.chunkPosY + 1, light, distance, 0f, 0, LightDirection.Up,
									LightDirection.None, LightDirection.Up);
								ArtificialLightPropagation(light.chunkPosX - 1, light.chunkPosY, light, distance, 0f, 0, LightDirection.Left,
									LightDirection.None, LightDirection.Left);
								ArtificialLightPropagation(light.chunkPosX + 1, light.chunkPosY, light, distance, 0f, 0, LightDirection.Right,
									LightDirection.None, LightDirection.Right);
								ArtificialLightPropagation(light.chunkPosX, light.chunkPosY - 1, light, distance, 0f, 0, LightDirection.Down,
									LightDirection.None, LightDirection.Down);
							}
					}
			}

		/// <summary>
		/// Lights not owned by a chunk: each is located in the planet by its position, spread the
		/// same way as artificial lights, and skipped when its MaxDistance is zero or less or no
		/// chunk lies under it.
		/// </summary>
		private void PropagateIndependentLight()
			{
				for (int k = 0; k < Planet.Instance.independentLightRegistry.Count; k++)
					{
						var light = Planet.Instance.independentLightRegistry[k];
						if (light.MaxDistance <= 0f)
							{
								continue;
							}
						float distance;
						if (light.Type == LightType.Flicker)
							{
								distance = Utils.RandomPerlinThread(light.MinFlicker, light.MaxDistance, 3f);
							}
						else
							{
								distance = light.MaxDistance;
							}

						ChunkBlock block = Planet.Instance.GetChunkBlock(light.position);
						// Unity's object truth test, false for a null chunk.
						if (!block.chunk)
							{
								continue;
							}

						Vector3 lightPos = light.position - block.chunk.cachedPosition;
						// The offset from the chunk's cached position is doubled; it is what
						// distances to the cell indices x, y are measured against below.
						lightPos *= 2;

						IndependentLightPropagation(block.x, block.y, block.chunk, light, lightPos, distance, 0f, 0,
							LightDirection.None, LightDirection.None, LightDirection.None);
						IndependentLightPropagation(block.x, block.y + 1, block.chunk, light, lightPos, distance, 0f, 0,
							LightDirection.Up, LightDirection.None, LightDirection.Up);
						IndependentLightPropagation(block.x - 1, block.y, block.chunk, light, lightPos, distance, 0f, 0,
							LightDirection.Left, LightDirection.None, LightDirection.Left);
						IndependentLightPropagation(block.x + 1, block.y, block.chunk, light, lightPos, distance, 0f, 0,
							LightDirection.Right, LightDirection.None, LightDirection.Right);
						IndependentLightPropagation(block.x, block.y - 1, block.chunk, light, lightPos, distance, 0f, 0,
							LightDirection.Down, LightDirection.None, LightDirection.Down);
					}
			}

		/// <summary>
		/// Shared recursive spread used by all three light kinds: each call maps (x, y), which stay
		/// relative to the light's chunk, onto the right chunk, adjusts the range for blocks,
		/// computes a linear falloff, writes the cell and steers to neighbors. lightBlocked is the
		/// strongest blocking met since the last air cell and lightBlockerCount the number of solid
		/// cells passed; both travel by value, so each branch keeps its own.
		/// </summary>
		private void AmbientLightPropagation(int x, int y, AmbientLight light, float maxDistance, float lightBlocked,
			int lightBlockerCount, LightDirection originDirection, LightDirection branchDirection,
			LightDirection lastDirection)
			{
				var chunk = light.Chunk;
				var realX = x;
				var realY = y;
				// Cells outside the light's chunk are mapped to a neighbor chunk and local
				// indices.
				if (x < 0 || x >= Chunk.size || y < 0 || y >= Chunk.size)
					{
						var dx = (int) Mathf.Floor(x/(float) Chunk.size);
						var dy = (int) Mathf.Floor(y/(float) Chunk.size);
						// With a chunk size of 16, x = -1 gives dx = -1 and realX 15, and x = 17
						// gives dx = 1 and realX 1; x - dx*size is already in 0..size-1, so Abs
						// changes nothing.
						realX = Mathf.Abs(dx*Chunk.size - x);
						realY = Mathf.Abs(dy*Chunk.size - y);
						// The neighbor is offset from the light's chunk, not the previous cell's;
						// a missing neighbor ends this path.
						chunk = Planet.GetChunk(chunk.ChunkId.x + dx, chunk.ChunkId.y + dy);
						if (chunk == null)
							{
								return;
							}
					}

				if (chunk.GetBlock(realX, realY) > 0)
					{
						// Every solid cell counts here; the count is never lowered along a path
						// and only shortens the range once the light reaches air again.
						lightBlockerCount++;
						var blocking = ((Block) ItemDatabase.Instance.items[chunk.GetBlock(realX, realY)]).lightBlocking;
						if (blocking > lightBlocked)
							{
								lightBlocked = blocking;
								// Example: range 10 entering a 0.5-blocking cell 3 cells away
								// becomes (10 + 6) * 0.5 = 8, so a = (8 - 3) / 8 = 0.625 instead
								// of 0.7. A later block re-scales only if it blocks more than the
								// strongest one since the last air cell.
								maxDistance += Vector2.Distance(light.Position, new Vector2(x, y))*2;
								maxDistance *= 1 - lightBlocked;
							}
					}
				else if (lightBlocked > 0)
					{
						// Leaving blocks for air doubles the range, then cuts 20% per solid cell
						// passed. Example: 8 after one blocker gives 8 * 2 * 0.8 = 12.8. Five
						// blockers give a zero range, whose a below is negative infinity and is
						// rejected; more give a negative range that returns here.
						lightBlocked = 0f;
						maxDistance *= 2;
						maxDistance *= 1 - lightBlockerCount*0.2f;
						if (maxDistance < 0)
							{
								return;
							}
					}
				// Linear falloff: 1 at the light, 0 at the range; range 10 at distance 4 gives
				// 0.6.
				var a = (maxDistance - Vector2.Distance(light.Position, new Vector2(x, y)))/maxDistance;

				// Skip if already took
				if (a <= chunk.lightColors[realX, realY].a)
					{
						return;
					}

				// Overwrites the cell with the light's RGB and alpha a, so among ambient lights
				// the one giving the highest a takes the cell outright; the check above also stops
				// the same light revisiting a cell with no gain.
				chunk.SetLightColor(realX, realY, new Color(light.Color.r, light.Color.g, light.Color.b, a));

				// Steering. On an arm (branch None) each cell continues straight and also steps
				// once to each side, tagging the step with the opposite side as its branch. A
				// tagged cell may then step only toward its tag or straight on, and never the same
				// way twice running, so side branches zigzag diagonally away from the arm; in an
				// Up arm a step to x+1 is tagged Left and can then move only left or up.
				switch (originDirection)
					{
						case LightDirection.Up:
							if (branchDirection != LightDirection.Left && lastDirection != LightDirection.Right)
								{
									AmbientLightPropagation(x + 1, y, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Left : branchDirection,
										LightDirection.Right);
								}
							if (branchDirection != LightDirection.Right && lastDirection != LightDirection.Left)
								{
									AmbientLightPropagation(x - 1, y, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Right : branchDirection,
										LightDirection.Left);
								}
							// The arm itself always goes straight on; a branch may go straight
							// only if its last step was sideways.
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Up)
								{
									AmbientLightPropagation(x, y + 1, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection, LightDirection.Up);
								}
							break;
						case LightDirection.Down:
							if (branchDirection != LightDirection.Left && lastDirection != LightDirection.Right)
								{
									AmbientLightPropagation(x + 1, y, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Left : branchDirection,
										LightDirection.Right);
								}
							if (branchDirection != LightDirection.Right && lastDirection != LightDirection.Left)
								{
									AmbientLightPropagation(x - 1, y, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Right : branchDirection,
										LightDirection.Left);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Down)
								{
									AmbientLightPropagation(x, y - 1, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection, LightDirection.Down);
								}
							break;
						case LightDirection.Left:
							if (branchDirection != LightDirection.Down && lastDirection != LightDirection.Up)
								{
									AmbientLightPropagation(x, y + 1, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Up : branchDirection,
										LightDirection.Up);
								}
							if (branchDirection != LightDirection.Up && lastDirection != LightDirection.Down)
								{
									AmbientLightPropagation(x, y - 1, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Down : branchDirection,
										LightDirection.Down);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Left)
								{
									AmbientLightPropagation(x - 1, y, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection, LightDirection.Left);
								}
							break;
						case LightDirection.Right:
							if (branchDirection != LightDirection.Down && lastDirection != LightDirection.Up)
								{
									AmbientLightPropagation(x, y + 1, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Up : branchDirection,
										LightDirection.Up);
								}
							if (branchDirection != LightDirection.Up && lastDirection != LightDirection.Down)
								{
									AmbientLightPropagation(x, y - 1, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Down : branchDirection,
										LightDirection.Down);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Right)
								{
									AmbientLightPropagation(x + 1, y, light, maxDistance, lightBlocked, lightBlockerCount,
										originDirection, branchDirection, LightDirection.Right);
								}
							break;
					}
			}

		/// <summary>
		/// Same spread as for ambient light, from the artificial light's chunk and Position, but
		/// writing colored light that blends with what the cell holds instead of replacing it.
		/// </summary>
		private void ArtificialLightPropagation(int x, int y, ArtificialLight light, float maxDistance, float lightBlocked,
			int lightBlockerCount, LightDirection originDirection, LightDirection branchDirection, LightDirection lastDirection)
			{
				var chunk = light.Chunk;
				var realX = x;
				var realY = y;
				if (x < 0 || x >= Chunk.size || y < 0 || y >= Chunk.size)
					{
						var dx = (int) Mathf.Floor(x/(float) Chunk.size);
						var dy = (int) Mathf.Floor(y/(float) Chunk.size);
						realX = Mathf.Abs(dx*Chunk.size - x);
						realY = Mathf.Abs(dy*Chunk.size - y);
						chunk = Planet.GetChunk(chunk.ChunkId.x + dx, chunk.ChunkId.y + dy);
						if (chunk == null)
							{
								return;
							}
					}
				// Any nonzero block counts as solid here, where the ambient spread tests for
				// greater than zero.
				if (chunk.GetBlock(realX, realY) != 0)
					{
						lightBlockerCount++;
						var blocking = ((Block) ItemDatabase.Instance.items[chunk.GetBlock(realX, realY)]).lightBlocking;
						if (blocking > lightBlocked)
							{
								lightBlocked = blocking;
								maxDistance += Vector2.Distance(light.Position, new Vector2(x, y))*2;
								maxDistance *= 1 - lightBlocked;
							}
					}
				else if (lightBlocked > 0)
					{
						lightBlocked = 0f;
						maxDistance *= 2;
						maxDistance *= 1 - lightBlockerCount*0.2f;
						if (maxDistance < 0)
							{
								return;
							}
					}
				float distFromLight = (maxDistance - Vector2.Distance(light.Position, new Vector2(x, y)))/maxDistance;

				// Cells at or beyond the range end the path.
				if (distFromLight <= 0)
					{
						return;
					}

				var origLightColor = chunk.GetLightColor(realX, realY);
				var r = light.Color.r*distFromLight;
				var g = light.Color.g*distFromLight;
				var b = light.Color.b*distFromLight;
				var newLightPoint = new Color(r, g, b);
				// Alpha weights red 2, green 3, blue 1 out of 6. Example: color (1, 0.5, 0) at
				// falloff 0.5 gives r 0.5, g 0.25, b 0 and a = (0.5 + 0.5 + 0 + 0.25 * 3) / 6 ≈
				// 0.29.
				newLightPoint.a = (r + r + b + g + g + g)/6;

				// Prunes the path when this light is no brighter, by that alpha, than what the
				// cell already holds; this also stops the same light revisiting a cell.
				if (newLightPoint.a <= origLightColor.a)
					{
						return;
					}

				// Keeps the larger value per channel, so overlapping lights combine toward the
				// strongest component, and stores the new alpha.
				chunk.SetLightColor(realX, realY,
					new Color(Mathf.Max(newLightPoint.r, origLightColor.r), Mathf.Max(newLightPoint.g, origLightColor.g),
						Mathf.Max(newLightPoint.b, origLightColor.b), newLightPoint.a));

				switch (originDirection)
					{
						case LightDirection.Up:
							if (branchDirection != LightDirection.Left && lastDirection != LightDirection.Right)
								{
									ArtificialLightPropagation(x + 1, y, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Left : branchDirection,
										LightDirection.Right);
								}
							if (branchDirection != LightDirection.Right && lastDirection != LightDirection.Left)
								{
									ArtificialLightPropagation(x - 1, y, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Right : branchDirection,
										LightDirection.Left);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Up)
								{
									ArtificialLightPropagation(x, y + 1, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection, LightDirection.Up);
								}
							break;
						case LightDirection.Down:
							if (branchDirection != LightDirection.Left && lastDirection != LightDirection.Right)
								{
									ArtificialLightPropagation(x + 1, y, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Left : branchDirection,
										LightDirection.Right);
								}
							if (branchDirection != LightDirection.Right && lastDirection != LightDirection.Left)
								{
									ArtificialLightPropagation(x - 1, y, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Right : branchDirection,
										LightDirection.Left);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Down)
								{
									ArtificialLightPropagation(x, y - 1, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection, LightDirection.Down);
								}
							break;
						case LightDirection.Left:
							if (branchDirection != LightDirection.Down && lastDirection != LightDirection.Up)
								{
									ArtificialLightPropagation(x, y + 1, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Up : branchDirection, LightDirection.Up);
								}
							if (branchDirection != LightDirection.Up && lastDirection != LightDirection.Down)
								{
									ArtificialLightPropagation(x, y - 1, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Down : branchDirection,
										LightDirection.Down);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Left)
								{
									ArtificialLightPropagation(x - 1, y, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection, LightDirection.Left);
								}
							break;
						case LightDirection.Right:
							if (branchDirection != LightDirection.Down && lastDirection != LightDirection.Up)
								{
									ArtificialLightPropagation(x, y + 1, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Up : branchDirection, LightDirection.Up);
								}
							if (branchDirection != LightDirection.Up && lastDirection != LightDirection.Down)
								{
									ArtificialLightPropagation(x, y - 1, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection == LightDirection.None ? LightDirection.Down : branchDirection,
										LightDirection.Down);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Right)
								{
									ArtificialLightPropagation(x + 1, y, light, maxDistance, lightBlocked, lightBlockerCount, originDirection,
										branchDirection, LightDirection.Right);
								}
							break;
					}
			}

		/// <summary>
		/// Same spread for independent lights; chunk is always the chunk under the light and x, y
		/// stay relative to it, while auxchunk is the chunk actually written. Distances use the
		/// doubled lightPos.
		/// </summary>
		private void IndependentLightPropagation(int x, int y, Chunk chunk, IndependentLight light, Vector3 lightPos,
			float maxDistance, float lightBlocked, int lightBlockerCount, LightDirection originDirection, LightDirection branchDirection, LightDirection lastDirection)
			{
				Chunk auxchunk = chunk;
				var realX = x;
				var realY = y;
				if (x < 0 || x >= Chunk.size || y < 0 || y >= Chunk.size)
					{
						var dx = (int) Mathf.Floor(x/(float) Chunk.size);
						var dy = (int) Mathf.Floor(y/(float) Chunk.size);
						realX = Mathf.Abs(dx*Chunk.size - x);
						realY = Mathf.Abs(dy*Chunk.size - y);
						auxchunk = Planet.GetChunk(auxchunk.ChunkId.x + dx, auxchunk.ChunkId.y + dy);
						if (auxchunk == null)
							{
								return;
							}
					}
				if (auxchunk.GetBlock(realX, realY) != 0)
					{
						lightBlockerCount++;
						var blocking = ((Block) ItemDatabase.Instance.items[auxchunk.GetBlock(realX, realY)]).lightBlocking;
						if (blocking > lightBlocked)
							{
								lightBlocked = blocking;
								// The range is clamped to 0..15 before the blocking term is added.
								// Example: range 20, blocking 0.5 at distance 3 gives (15 + 6) *
								// 0.5 = 10.5.
								maxDistance = Mathf.Clamp(maxDistance, 0, 15) + Vector2.Distance(lightPos, new Vector2(x, y))*2;
								maxDistance *= 1 - lightBlocked;
							}
					}
				else if (lightBlocked > 0)
					{
						lightBlocked = 0f;
						maxDistance *= 2;
						maxDistance *= 1 - lightBlockerCount*0.2f;
						if (maxDistance < 0)
							{
								return;
							}
					}
				float a = (maxDistance - Vector2.Distance(lightPos, new Vector2(x, y)))/maxDistance;

				// Cells at or beyond the range end the path.
				if (a <= 0)
					{
						return;
					}

				Color origLightColor = auxchunk.GetLightColor(realX, realY);
				var newLightPoint = new Color(light.Color.r*a, light.Color.g*a, light.Color.b*a);
				// Unlike the other spreads there is no comparison with the stored color before
				// recursing: every cell in range gets the per-channel max with alpha 1 from the
				// three-argument Color, and its neighbors are visited, so only the range and
				// missing chunks end a path.
				auxchunk.SetLightColor(realX, realY,
					new Color(Mathf.Max(newLightPoint.r, origLightColor.r), Mathf.Max(newLightPoint.g, origLightColor.g),
						Mathf.Max(newLightPoint.b, origLightColor.b)));


				switch (originDirection)
					{
						case LightDirection.Up:
							if (branchDirection != LightDirection.Left && lastDirection != LightDirection.Right)
								{
									// The start chunk is passed on, not auxchunk, keeping every
									// mapping relative to the light's chunk.
									IndependentLightPropagation(x + 1, y, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Left : branchDirection,
										LightDirection.Right);
								}
							if (branchDirection != LightDirection.Right && lastDirection != LightDirection.Left)
								{
									IndependentLightPropagation(x - 1, y, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Right : branchDirection,
										LightDirection.Left);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Up)
								{
									IndependentLightPropagation(x, y + 1, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection, LightDirection.Up);
								}
							break;
						case LightDirection.Down:
							if (branchDirection != LightDirection.Left && lastDirection != LightDirection.Right)
								{
									IndependentLightPropagation(x + 1, y, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Left : branchDirection,
										LightDirection.Right);
								}
							if (branchDirection != LightDirection.Right && lastDirection != LightDirection.Left)
								{
									IndependentLightPropagation(x - 1, y, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Right : branchDirection,
										LightDirection.Left);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Down)
								{
									IndependentLightPropagation(x, y - 1, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection, LightDirection.Down);
								}
							break;
						case LightDirection.Left:
							if (branchDirection != LightDirection.Down && lastDirection != LightDirection.Up)
								{
									IndependentLightPropagation(x, y + 1, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Up : branchDirection,
										LightDirection.Up);
								}
							if (branchDirection != LightDirection.Up && lastDirection != LightDirection.Down)
								{
									IndependentLightPropagation(x, y - 1, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Down : branchDirection,
										LightDirection.Down);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Left)
								{
									IndependentLightPropagation(x - 1, y, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection, LightDirection.Left);
								}
							break;
						case LightDirection.Right:
							if (branchDirection != LightDirection.Down && lastDirection != LightDirection.Up)
								{
									IndependentLightPropagation(x, y + 1, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Up : branchDirection,
										LightDirection.Up);
								}
							if (branchDirection != LightDirection.Up && lastDirection != LightDirection.Down)
								{
									IndependentLightPropagation(x, y - 1, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection == LightDirection.None ? LightDirection.Down : branchDirection,
										LightDirection.Down);
								}
							if (branchDirection == LightDirection.None || lastDirection != LightDirection.Right)
								{
									IndependentLightPropagation(x + 1, y, chunk, light, lightPos, maxDistance, lightBlocked,
										lightBlockerCount,
										originDirection, branchDirection, LightDirection.Right);
								}
							break;
					}
			}

		/// <summary>
		/// Runs on the main thread just before a pass is requested, so the worker reads each
		/// independent light's position as updated here.
		/// </summary>
		private void UpdateIndependentLightPos()
			{
				for (var i = 0; i < Planet.Instance.independentLightRegistry.Count; i++)
					{
						Planet.Instance.independentLightRegistry[i].UpdatePosition();
					}
			}

		public static bool isActive
			{
				// True once any instance's Awake has run; nothing here clears it.
				get { return instance != null; }
			}

		public static LightingManager Instance
			{
				get { return instance; }
			}
	}
