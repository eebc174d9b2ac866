/*
 * Keeps an editable map as a sparse dictionary of per-cell records and mirrors every edit into the
 * live Planet so the scene shows what will be saved. Each Set/Remove method looks up the record by
 * a key taken from coordinates relative to origin, checks what the layers allow, writes the record
 * back and clears saved. A record left equal to the default value is dropped, so only non-empty
 * cells are stored. Save backs up any existing file, then writes a header with bounds and every
 * record, and Load and LoadMap parse that same layout back into a dictionary.
 */
using EntityManager;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor{
	[Serializable]
	public class Map{
		/// <summary>
		/// Written as the first field of every saved file.
		/// </summary>
		private const ushort version = 1;

		public string path;
		/// <summary>
		/// Stored keys are relative to this point, e.g. planet cell (4003, 2018) becomes map cell
		/// (3, -2).
		/// </summary>
		public Vector2i origin = new Vector2i(4000, 2020);
		public Dictionary<int, MapBlockData> map = new Dictionary<int, MapBlockData>();
		/// <summary>
		/// Starts true, goes false on any edit and is set true again by a successful Save, Load or
		/// New.
		/// </summary>
		bool saved = true;
		public bool Saved { get { return saved; }}
		public Vector2i minBounds;
		public Vector2i maxBounds;

		/// <summary>
		/// A file to open once an unnamed map has been named and saved; Save passes it to the save
		/// window and then clears it.
		/// </summary>
		public string loadPath;

		/// <summary>
		/// TryGetValue leaves the out value at its default when the cell is absent, so callers get
		/// an all-zero record with null item and entity rather than an error.
		/// </summary>
		public MapBlockData GetMapBlockData(Vector2i position){
			MapBlockData mapBlockData;
			map.TryGetValue(PlanetCoordToMapKey(position), out mapBlockData);
			return mapBlockData;
		}

		public Vector2i GetMapCoordinates(){
			return GetMapCoordinates(Planet.Instance.GetPlanetCoordinates());
		}

		/// <summary>
		/// Plain subtraction of origin with no bounds check, so planet cells left of or above
		/// origin give negative map coordinates.
		/// </summary>
		public Vector2i GetMapCoordinates(Vector2i planetCoordinates){
			return new Vector2i(planetCoordinates.x - origin.x, planetCoordinates.y - origin.y);
		}

		/// <summary>
		/// Places or clears (id 0) the front block; replace false only fills cells whose front
		/// block is empty, unless the current block is a spawner, which is always overwritten.
		/// </summary>
		public void SetFrontBlock(ushort id, Vector2i position, bool replace = true){
			bool changed = false;

			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			// Set
			if (map.TryGetValue(key, out mapBlockData)){
				// A spawner may only go into a cell with no record at all.
				if (id == (ushort)BlockID.Spawner){
					// Cannot paste spawner over existing data.
					return;
				}
				if (mapBlockData.block == (ushort)BlockID.Spawner){
					replace = true;
				}
				// The spawner check above has already returned, so the id != Spawner test here
				// always holds.
				if ((replace && id != (ushort)BlockID.Spawner) || id == 0 || mapBlockData.block == 0){
					// Test if there is coverage above this position, removes it if is so.
					MapBlockData mapBlockDataTop;
					// Coverage at a cell needs the cell at y + 1 to be empty, so filling this cell
					// makes the coverage on the cell at y - 1 invalid; a cell with coverage must
					// already have a record, so the coverage > 0 test also proves it exists.
					map.TryGetValue(PlanetCoordToMapKey(new Vector2i(position.x, position.y - 1)), out mapBlockDataTop);
					if (mapBlockDataTop.coverage > 0){
						SetCoverage(0, new Vector2i(position.x, position.y - 1));
					}
					
					mapBlockData.block = id;
					// A cell holding a block cannot keep liquid.
					mapBlockData.liquid = LiquidID.None;
					mapBlockData.liquidMass = 0;
					map[key] = mapBlockData;
					changed = true;
				}
			// New
			} else if (id > 0 && Planet.Instance.SetBlock(position.x, position.y, (BlockID)id, replace: replace)){
				map.Add(key, new MapBlockData(id));
				changed = true;
			}

			if (changed){
				saved = false;
				// Clearing the front block also clears coverage and ore, which SetCoverage and
				// SetOre only allow on top of a front block.
				if (id == 0){
					Planet.Instance.RemoveBlock(position.x, position.y);
					if (mapBlockData.coverage > 0){
						mapBlockData.coverage = 0;
						map[key] = mapBlockData;
						Planet.Instance.SetCoverage(position.x, position.y, 0);
					}
					if (mapBlockData.ore > 0){
						mapBlockData.ore = 0;
						map[key] = mapBlockData;
						Planet.Instance.SetOre(position.x, position.y, 0);
					}

				} else {
					Planet.Instance.SetBlock(position.x, position.y, (BlockID)id, replace: replace);
				}
				// Remove if null
				if (map[key] == new MapBlockData()){
					map.Remove(key);
				}

			}
		}

		/// <summary>
		/// Spawners are front-layer only, so they are refused here.
		/// </summary>
		public void SetBackBlock(ushort id, Vector2i position, bool replace = true){
			if (id == (ushort)BlockID.Spawner){
				return;
			}

			bool changed = false;

			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			if (map.TryGetValue(key, out mapBlockData)){
				if (replace || id == 0 || mapBlockData.backBlock == 0){
					mapBlockData.backBlock = id;
					// Painting the back layer removes a spawner from the front of the same cell.
					if (mapBlockData.block == (ushort)BlockID.Spawner){
						mapBlockData.block = 0;
						Planet.Instance.RemoveBlock(position.x, position.y);
					}
					map[key] = mapBlockData;
					changed = true;
				}
			} else if (id > 0){
				map.Add(key, new MapBlockData(backBlock: id));
				changed = true;
			}

			if (changed){
				saved = false;
				if (id == 0){
					Planet.Instance.RemoveBlock(position.x, position.y, true);
				} else {
					Planet.Instance.SetBlock(position.x, position.y, (BlockID)id, true, replace, true);
				}
				// Remove if null
				if (map[key] == new MapBlockData()){
					map.Remove(key);
				}
			}
		}

		/// <summary>
		/// Coverage only changes a cell that already has a record, so an empty cell never gets
		/// coverage.
		/// </summary>
		public void SetCoverage(ushort id, Vector2i position, bool replace = true){
			bool changed = false;

			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			if (map.TryGetValue(key, out mapBlockData)){
				// Bottom block for test validation
				MapBlockData bottomBlockData;
				map.TryGetValue(PlanetCoordToMapKey(new Vector2i(position.x, position.y + 1)), out bottomBlockData);

				// Clearing (id 0) is always allowed; otherwise the cell needs a front block other
				// than a spawner, the cell at y + 1 must be empty or a spawner, and replace must
				// be true or the cell must have no coverage yet.
				if (id == 0 || (mapBlockData.block > 0 && mapBlockData.block != (ushort)BlockID.Spawner && (bottomBlockData.block == 0 || bottomBlockData.block == (ushort)BlockID.Spawner) && (replace || mapBlockData.coverage == 0))){
					mapBlockData.coverage = id;
					map[key] = mapBlockData;
					changed = true;
				}
			}

			if (changed){
				saved = false;
				Planet.Instance.SetCoverage(position.x, position.y, id);
				// Remove if null
				if (map[key] == new MapBlockData()){
					map.Remove(key);
				}
			}
		}

		public void SetOre(ushort id, Vector2i position, bool replace = true){
			bool changed = false;

			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			if (map.TryGetValue(key, out mapBlockData)){
				// Same front-block rule as coverage, without the check on the cell below.
				if (id == 0 || (mapBlockData.block > 0 && mapBlockData.block != (ushort)BlockID.Spawner && (replace || mapBlockData.ore == 0))){
					mapBlockData.ore = id;
					map[key] = mapBlockData;
					changed = true;
				}
			}

			if (changed){
				saved = false;
				Planet.Instance.SetOre(position.x, position.y, id);
				// Remove if null
				if (map[key] == new MapBlockData()){
					map.Remove(key);
				}
			}
		}

		/// <summary>
		/// Mass 0 acts as a clear: an existing record gets LiquidID.None, and no new record is
		/// made.
		/// </summary>
		public void SetLiquid(LiquidID id, ushort mass, Vector2i position){
			bool changed = false;

			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			if (map.TryGetValue(key, out mapBlockData)){
				// Liquid is allowed where the front block is empty or has an id at or above
				// Spawner, e.g. on a spawner but not on a lower-numbered block.
				if (mapBlockData.block == 0 || mapBlockData.block >= (ushort)BlockID.Spawner){
					mapBlockData.liquid = mass > 0 ? id : LiquidID.None;
					mapBlockData.liquidMass = mass;
					map[key] = mapBlockData;
					changed = true;
				}
			} else if (id > 0 && mass > 0){
				map.Add(key, new MapBlockData(liquid: id, liquidMass: mass));
				changed = true;
			}

			if (changed){
				saved = false;
				Planet.Instance.SetLiquid(position.x, position.y, id, mass);
				// Remove if null
				if (map[key] == new MapBlockData()){
					map.Remove(key);
				}
			}
		}

		/// <summary>
		/// Places the item in the planet first, then stores its serialized bytes, so the record
		/// holds exactly what WorldItem.SaveToStream wrote.
		/// </summary>
		public void SetItem(ushort id, Vector2i position, SideDirection sideDirection){
			if (id == 0){ return; }

			WorldItem worldItem = Planet.Instance.SetItem(position.x, position.y, ItemDatabase.Instance.items[id] as Misc, false, sideDirection);

			byte[] itemData;
			using (MemoryStream m = new MemoryStream()){
				using (BinaryWriter writer = new BinaryWriter(m)){
					worldItem.SaveToStream(writer);
					itemData = m.ToArray();
				}
			}

			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			if (map.TryGetValue(key, out mapBlockData)){
				mapBlockData.item = itemData;
				
				// An item takes the place of the front block in this cell.
				if (mapBlockData.block > 0){
					mapBlockData.block = 0;
					Planet.Instance.RemoveBlock(position.x, position.y);
				}
				map[key] = mapBlockData;
			} else {
				map.Add(key, new MapBlockData(item: itemData));
			}
			// Unlike the block setters, this method skips the empty-record check; a stored item
			// makes the record non-empty anyway.
			saved = false;
		}

		/// <summary>
		/// Finds the item through the chunk block at the given position, then keys the record by
		/// the item's own chunk coordinates, which need not be the position passed in.
		/// </summary>
		public void RemoveItem(Vector2i position){
			ChunkBlock chunkBlock = Planet.Instance.GetChunkBlock(position.x, position.y);
			WorldItem worldItem = chunkBlock.chunk.registeredBlocks[chunkBlock.x, chunkBlock.y].worldItem;
			if (worldItem != null){
				MapBlockData mapBlockData;
				int key = PlanetCoordToMapKey(Planet.Instance.GetPlanetCoordinates(worldItem.chunk, worldItem.x, worldItem.y));
				if (map.TryGetValue(key, out mapBlockData)){
					mapBlockData.item = null;
					map[key] = mapBlockData;
					// The world item is removed only when a matching record exists; the record
					// stays in the dictionary with a null item.
					worldItem.Remove(false, true, false);
					saved = false;
				}
			}
		}

		public void SetEntity(EntityData entity, Vector2i position){
			bool hasMapBlockData = false;
			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			if (map.TryGetValue(key, out mapBlockData)){
				// Refuses cells that already hold an entity or a front block with an id between 1
				// and Spawner - 1; empty cells and spawner cells are allowed.
				if (mapBlockData.entity != null || (mapBlockData.block > 0 && mapBlockData.block < (ushort)BlockID.Spawner)){
					return; // Do not overwrite this position if something is here
				}
				hasMapBlockData = true;
			}

			// Instantiate entity.
			Entity entityObj = GameObject.Instantiate(entity.prefab);
			// Grid cells are half a world unit, e.g. cell (10, 4) spawns at (5, 2).
			entityObj.transform.position = (Vector3)(position * 0.5f);

			BaseMobAI mobAI = entityObj.GetComponent<BaseMobAI>();
			if (mobAI){
				// AI is switched off so the placed entity stays where it was put while editing.
				mobAI.enabled = false;
			}

			EntitySerializer entitySerializer = entityObj.GetComponent<EntitySerializer>();
			// The serializer records the planet cell, which is then part of the bytes stored
			// below.
			entitySerializer.planetPosition = position;

			// The manager tracks the entity's CharacterBounds alongside the stored bytes.
			MapEditorManager.Instance.entities.Add(entityObj.GetComponent<CharacterBounds>());

			// Serializer
			byte[] entityData;
			using (MemoryStream m = new MemoryStream()){
				using (BinaryWriter writer = new BinaryWriter(m)){
					entitySerializer.SaveToStream(writer);
					entityData = m.ToArray();
				}
			}

			if (hasMapBlockData){
				mapBlockData.entity = entityData;
				map[key] = mapBlockData;
			} else {
				map.Add(key, new MapBlockData(entity: entityData));
			}
			saved = false;
		}

		/// <summary>
		/// Clears only the stored entity bytes; a record emptied this way stays in the dictionary.
		/// </summary>
		public void RemoveEntity(Vector2i position){
			MapBlockData mapBlockData;
			int key = PlanetCoordToMapKey(position);
			if (map.TryGetValue(key, out mapBlockData)){
				mapBlockData.entity = null;
				map[key] = mapBlockData;
				saved = false;
			}
		}

		/// <summary>
		/// If the map has no path, Save opens the save window with Application.Quit as its next
		/// step and returns false, so quitting waits for the window.
		/// </summary>
		public void SaveAndQuit(string saveName){
			if (Save(saveName, Application.Quit)){
				Application.Quit();
			}
		}

		/// <summary>
		/// With no name given, Save uses the current path or opens the save window, handing it
		/// loadPath to open afterwards.
		/// </summary>
		public void SaveAndLoad(string loadPath){
			this.loadPath = loadPath;
			if (Save(null)){
				Load(loadPath);
			}
		}

		public void SaveAndLoad(string saveName, string loadPath){
			if (Save(saveName)){
				Load(loadPath);
			}
		}

		public void SaveAndNew(string saveName){
			if (Save(saveName, New)){
				New();
			}
		}

		// next: what to carry on with once the save window has saved an unnamed map
		public bool Save(string saveName, Action next = null){
			if (!string.IsNullOrEmpty(saveName)){
				path = saveName;
			}

			// The screen mask stays on while the save window is open; on a completed save it is
			// turned off below.
			MapEditorManager.Instance.ActivateScreenMask();
			if (string.IsNullOrEmpty(path)){
				MapEditorManager.Instance.saveWindow.Popup(SaveWindow.Type.Save, loadPath, next);
				loadPath = null;
				return false;
			}

			loadPath = null;

			// Backup
			if (File.Exists(path)){
				if (!Directory.Exists(Application.dataPath + "/../MapBackup")){
					Directory.CreateDirectory(Application.dataPath + "/../MapBackup");
				}
				// Takes the file name between the last slash or backslash and ".roamap" to name
				// the backups.
				string name = path.Substring(0, path.IndexOf(".roamap"));
				int lastSlash = name.LastIndexOfAny(new char[]{'\\', '/'}) + 1;
				name = name.Substring(lastSlash, name.Length - lastSlash);
				DirectoryInfo d = new DirectoryInfo(Application.dataPath + "/../MapBackup");
				FileInfo[] infos = d.GetFiles(name + ".roamap_bak*");
				// With 10 or more backups, the oldest by creation time is deleted and the rest are
				// renamed _bak1 upward, so the current file becomes _bak10; e.g. with 3 backups it
				// becomes _bak4.
				if (infos.Length >= 10){
					// Move last file up, delete the first one (to keep just 10 copies)
					infos = infos.OrderBy(f => f.CreationTime).ToArray();
					infos[0].Delete();
					for (int i=1; i<infos.Length; i++){
						infos[i].MoveTo(Application.dataPath + "/../MapBackup/" + name + ".roamap_bak" + i);
					}
					File.Move(path, Application.dataPath + "/../MapBackup/" + name + ".roamap_bak" + 10);

				} else {
					File.Move(path, Application.dataPath + "/../MapBackup/" + name + ".roamap_bak" + (infos.Length+1));
				}
			}

			// Bounds
			CalculateBounds();
			
			using (FileStream fileStream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite)){
				using (BinaryWriter writer = new BinaryWriter(fileStream)){
					// Layout: ushort version, flag byte, four int bounds, then per record int x,
					// int y, four ushort layers, byte liquid, ushort liquidMass, and an int length
					// with bytes for item and then entity, where length 0 means none.
					writer.Write(version);
					writer.Write((byte)1);

					// Bounds
					writer.Write(minBounds.x);
					writer.Write(minBounds.y);
					writer.Write(maxBounds.x);
					writer.Write(maxBounds.y);

					// Blocks
					foreach (KeyValuePair<int, MapBlockData> pair in map){
						// Records are written with map-relative coordinates rather than dictionary
						// keys, and Load turns them back into keys.
						Vector2i key = Utils.ConvertToCoordSigned(pair.Key);
						writer.Write(key.x);
						writer.Write(key.y);
						writer.Write(pair.Value.block);
						writer.Write(pair.Value.backBlock);
						writer.Write(pair.Value.coverage);
						writer.Write(pair.Value.ore);
						writer.Write((byte)pair.Value.liquid);
						writer.Write(pair.Value.liquidMass);
						if (pair.Value.item != null){
							writer.Write(pair.Value.item.Length);
							writer.Write(pair.Value.item);
						} else {
							writer.Write(0);
						}
						if (pair.Value.entity != null){
							writer.Write(pair.Value.entity.Length);
							writer.Write(pair.Value.entity);
						} else {
							writer.Write(0);
						}
					}
				}
			}

			saved = true;
			MapEditorManager.Instance.DeactivateScreenMask();
			MessageManager.Instance.AddLangMessage("Map Saved");
			return true;
		}

		/// <summary>
		/// A missing file shows an error and leaves the current map as it is; in both cases the
		/// screen mask is turned off.
		/// </summary>
		public void Load(string loadPath){
			if (File.Exists(loadPath)){
				map.Clear();
				saved = true;
				path = loadPath;
				using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read)){
					using (BinaryReader reader = new BinaryReader(fileStream)){
						// Version, flags and bounds are read only to step past the header in the
						// order Save writes it.
						ushort version = reader.ReadUInt16();
						byte flags = reader.ReadByte();

						// Bounds
						reader.ReadInt32();
						reader.ReadInt32();
						reader.ReadInt32();
						reader.ReadInt32();

						// The file has no record count, so reading goes on until the stream ends.
						while (fileStream.Position < fileStream.Length){
							Vector2i key;
							key.x = reader.ReadInt32();
							key.y = reader.ReadInt32();

							MapBlockData mapBlockData = new MapBlockData();
							mapBlockData.block = reader.ReadUInt16();
							mapBlockData.backBlock = reader.ReadUInt16();
							mapBlockData.coverage = reader.ReadUInt16();
							mapBlockData.ore = reader.ReadUInt16();
							mapBlockData.liquid = (LiquidID)reader.ReadByte();
							mapBlockData.liquidMass = reader.ReadUInt16();
							int dataLength = reader.ReadInt32();
							if (dataLength > 0){
								mapBlockData.item = reader.ReadBytes(dataLength);
							}
							dataLength = reader.ReadInt32();
							if (dataLength > 0){
								mapBlockData.entity = reader.ReadBytes(dataLength);
							}
							
							map.Add(Utils.ConvertToKeySigned(key), mapBlockData);
						}
					}
				}
				// Runs after the dictionary is filled so the reloaded chunks can use the new map.
				Planet.Instance.ReloadAllChunks();

			} else {
				MapEditorManager.Instance.confirmation.PopupOk(LanguageManager.Instance.GetLanguageString("Error"), LanguageManager.Instance.GetLanguageString("Invalid File"));
			}
			
			MapEditorManager.Instance.DeactivateScreenMask();
		}

		public void New(){
			map.Clear();
			saved = true;
			// Clearing the path makes the next Save open the save window.
			path = null;
			Planet.Instance.ReloadAllChunks();
		}

		/// <summary>
		/// Parses the same layout as Load into a fresh dictionary without touching this instance or
		/// the planet; a missing file gives an empty dictionary.
		/// </summary>
		public static Dictionary<int, MapBlockData> LoadMap(string path){
			Dictionary<int, MapBlockData> map = new Dictionary<int, MapBlockData>();
			if (File.Exists(path)){
				using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read)){
					using (BinaryReader reader = new BinaryReader(fileStream)){
						ushort version = reader.ReadUInt16();
						byte flags = reader.ReadByte();

						// Bounds
						reader.ReadInt32();
						reader.ReadInt32();
						reader.ReadInt32();
						reader.ReadInt32();

						while (fileStream.Position < fileStream.Length){
							Vector2i key;
							key.x = reader.ReadInt32();
							key.y = reader.ReadInt32();

							MapBlockData mapBlockData = new MapBlockData();
							mapBlockData.block = reader.ReadUInt16();
							mapBlockData.backBlock = reader.ReadUInt16();
							mapBlockData.coverage = reader.ReadUInt16();
							mapBlockData.ore = reader.ReadUInt16();
							mapBlockData.liquid = (LiquidID)reader.ReadByte();
							mapBlockData.liquidMass = reader.ReadUInt16();
							int dataLength = reader.ReadInt32();
							if (dataLength > 0){
								mapBlockData.item = reader.ReadBytes(dataLength);
							}
							dataLength = reader.ReadInt32();
							if (dataLength > 0){
								mapBlockData.entity = reader.ReadBytes(dataLength);
							}
							
							map.Add(Utils.ConvertToKeySigned(key), mapBlockData);
						}
					}
				}
			}
			return map;
		}

		/// <summary>
		/// Scans every record's map-relative coordinates, e.g. cells (3, -2) and (-1, 5) give min
		/// (-1, -2) and max (3, 5).
		/// </summary>
		void CalculateBounds(){
			bool first = true;
			// an empty map has no bounds of its own
			minBounds = maxBounds = new Vector2i(0, 0);
			foreach (KeyValuePair<int, MapBlockData> pair in map){
				Vector2i key = Utils.ConvertToCoordSigned(pair.Key);
				if (first){
					first = false;
					minBounds = key;
					maxBounds = key;
				} else {
					if (key.x < minBounds.x){
						minBounds.x = key.x;
					}
					if (key.y < minBounds.y){
						minBounds.y = key.y;
					}
					if (key.x > maxBounds.x){
						maxBounds.x = key.x;
					}
					if (key.y > maxBounds.y){
						maxBounds.y = key.y;
					}
				}
			}
		}


		/// <summary>
		/// Converts planet coordinates to a dictionary key relative to origin; every read and write
		/// of map goes through this.
		/// </summary>
		public int PlanetCoordToMapKey(Vector2i position){
			return Utils.ConvertToKeySigned(position.x-origin.x, position.y-origin.y);
		}
	}
}


/// <summary>
/// One cell's layers; the default value, with every number zero and both arrays null, stands for an
/// empty cell.
/// </summary>
public struct MapBlockData{
	public ushort block;
	public ushort backBlock;
	public ushort coverage;
	public ushort ore;
	public LiquidID liquid;
	public ushort liquidMass;


	/// <summary>
	/// Serialized WorldItem bytes as written by its SaveToStream.
	/// </summary>
	public byte[] item;
	/// <summary>
	/// Serialized entity bytes as written by EntitySerializer.SaveToStream.
	/// </summary>
	public byte[] entity;

	public MapBlockData(ushort block = 0, ushort backBlock = 0, ushort coverage = 0, ushort ore = 0, LiquidID liquid = LiquidID.None, ushort liquidMass = 0, byte[] item = null, byte[] entity = null){
		this.block = block;
		this.backBlock = backBlock;
		this.coverage = coverage;
		this.ore = ore;
		this.liquid = liquid;
		this.liquidMass = liquidMass;
		this.item = item;
		this.entity = entity;
	}

	public override bool Equals(object obj){
		if (obj is MapBlockData){
			MapBlockData m = (MapBlockData)obj;
			// Item and entity are compared by reference, so two records with equal bytes in
			// separate arrays are not equal.
			if (block == m.block && backBlock == m.backBlock && coverage == m.coverage && ore == m.ore && liquid == m.liquid && liquidMass == m.liquidMass && item == m.item && entity == m.entity){
				return true;
			}
		}
		return false;
	}

	public override int GetHashCode(){
		// XOR of the field hashes; ore is not included, so records differing only in ore share a
		// hash while still being unequal.
		return block.GetHashCode() ^ backBlock.GetHashCode() ^ coverage.GetHashCode() ^ liquid.GetHashCode() ^ liquidMass.GetHashCode() ^ (item != null ? item.GetHashCode() : 0) ^ (entity != null ? entity.GetHashCode() : 0);
	}

	public static bool operator == (MapBlockData m1, MapBlockData m2){
		if (m1.block == m2.block && m1.backBlock == m2.backBlock && m1.coverage == m2.coverage && m1.ore == m2.ore && m1.liquid == m2.liquid && m1.liquidMass == m2.liquidMass && m1.item == m2.item && m1.entity == m2.entity){
			return true;
		}
		return false;
	}

	public static bool operator != (MapBlockData m1, MapBlockData m2){
		// The exact negation of ==, checking the same fields with the same reference comparison of
		// the arrays.
		if (m1.block != m2.block || m1.backBlock != m2.backBlock || m1.coverage != m2.coverage || m1.ore != m2.ore || m1.liquid != m2.liquid || m1.liquidMass != m2.liquidMass || m1.item != m2.item || m1.entity != m2.entity){
			return true;
		}
		return false;
	}
}
