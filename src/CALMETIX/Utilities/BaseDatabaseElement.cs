using CALMETIX.ArrayManipulation;

namespace CALMETIX.Utilities
{
	/// <summary>
	/// A record of the device's database files: a tag, a header, then the child records. List records
	/// (tags "mhl...") hold their number of children where the others hold their total length.
	/// </summary>
	public abstract class BaseDatabaseElement
	{
		protected byte[] _data;
		protected int _offset;

		/// <summary>
		/// Reads the record at offset and hands each child record to AddChild.
		/// </summary>
		public virtual void Read(byte[] data, int offset)
		{
			_data = data;
			_offset = offset;
			bool isList = IsList(data, offset);
			uint count = isList ? data.ReadUInt32(offset + 8) : uint.MaxValue;
			int end = isList ? data.Length : offset + (int)data.ReadUInt32(offset + 8);
			int position = offset + (int)data.ReadUInt32(offset + 4);
			for (uint i = 0; i < count && position < end; i++)
			{
				AddChild(data.ReadTag(position), position);
				position = GetRecordEnd(data, position);
			}
		}

		/// <summary>
		/// Keeps the children that the record needs; the others are skipped.
		/// </summary>
		protected virtual void AddChild(string tag, int position)
		{
		}

		protected T ReadChild<T>(T element, int position) where T : BaseDatabaseElement
		{
			element.Read(_data, position);
			return element;
		}

		protected uint ReadUInt32(int field)
		{
			return _data.ReadUInt32(_offset + field);
		}

		private static bool IsList(byte[] data, int position)
		{
			return data.ReadTag(position).StartsWith("mhl");
		}

		private static int GetRecordEnd(byte[] data, int position)
		{
			if (!IsList(data, position)) return position + (int)data.ReadUInt32(position + 8);
			int end = position + (int)data.ReadUInt32(position + 4);
			for (uint i = 0; i < data.ReadUInt32(position + 8); i++) end = GetRecordEnd(data, end);
			return end;
		}
	}
}
