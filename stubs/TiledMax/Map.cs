// Replaces TiledMax, the Tiled .tmx map reader, with what the game calls: a map's size and the tile
// ids of its layers. Layers are read in file order from base64, zlib-compressed data (width*height
// little-endian 32-bit ids); tilesets, objects and properties are not read.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace TiledMax
{
	public class Map
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		// layers[layer][x, y]; 0 is no tile.
		private List<int[,]> layers = new List<int[,]>();

		public static Map Open(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			XmlElement root = doc.DocumentElement;
			Map m = new Map();
			m.Width = int.Parse(root.GetAttribute("width"));
			m.Height = int.Parse(root.GetAttribute("height"));
			foreach (XmlElement layer in root.SelectNodes("layer"))
			{
				byte[] ids = new byte[m.Width * m.Height * 4];
				using (MemoryStream packed = new MemoryStream(Convert.FromBase64String(layer["data"].InnerText.Trim())))
				using (ZLibStream data = new ZLibStream(packed, CompressionMode.Decompress))
					data.ReadExactly(ids, 0, ids.Length);
				int[,] tiles = new int[m.Width, m.Height];
				for (int i = 0; i < m.Width * m.Height; i++)
					tiles[i % m.Width, i / m.Width] = BinaryPrimitives.ReadInt32LittleEndian(ids.AsSpan(i * 4));
				m.layers.Add(tiles);
			}
			return m;
		}

		public int getTileId(int x, int y, int layer)
		{
			return layers[layer][x, y];
		}

		public void setTileId(int x, int y, int layer, int id)
		{
			layers[layer][x, y] = id;
		}
	}
}
