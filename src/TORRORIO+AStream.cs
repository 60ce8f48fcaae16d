/*
 * Nested in TORRORIO, three pieces of the storage layer sit here: number helpers and closing for
 * AStream, the AMemory byte buffer, and the public surface of AssociateIndex. AStream turns float
 * and double values to and from raw bytes through BitConverter, and the Get forms put Position
 * back after reading. AMemory keeps bytes in a List<byte> with a long cursor. Writes overwrite in
 * place and then append, while Insert and Delete shift the bytes that follow the cursor. Every
 * public AssociateIndex member calls SetBusy, hands off to a private or shared helper with the
 * instance, wraps any exception with an "Error RCC." prefix, and calls ResetBusy in finally.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public partial class TORRORIO
{// Шлюз основных функций работы с содержимым файлов
    public sealed partial class AStream : IDisposable
    {// Работа с потоком
        /// <summary>
        /// Peeks at a float: it reads 4 bytes at the current Position and then seeks back, so the
        /// next read sees the same bytes again.
        /// </summary>
        public float GetSingle()
        {
            long pos = Position;
            // BitConverter uses the byte order of the running machine
            // (BitConverter.IsLittleEndian), so stored values follow that order.
            float f = BitConverter.ToSingle(Read(4),0);
            Position = pos;
            return f;
        }
        /// <summary>
        /// Reads a float at an absolute offset and then restores the caller's Position. If Read
        /// throws, the restoring line is never reached and Position stays at pos.
        /// </summary>
        public float GetSingle(long pos)
        {
            long pos_string = Position;
            Position = pos;
            float f = BitConverter.ToSingle(Read(4), 0);
            // Restoring the saved position lets callers read a field at any offset without
            // disturbing a sequential read that is in progress.
            Position = pos_string;
            return f;
        }
        /// <summary>
        /// WriteSingle goes through Write and SetSingle goes through Set. Both get the same 4 bytes
        /// from BitConverter. The double methods below repeat this pairing with 8 bytes.
        /// </summary>
        public void WriteSingle(float f)
        {
            Write(BitConverter.GetBytes(f));
        }
        public void SetSingle(float f)
        {
            Set(BitConverter.GetBytes(f));
        }
        public void SetSingle(float f, long pos)
        {
            Set(BitConverter.GetBytes(f),pos);
        }
        /// <summary>
        /// Unlike GetDouble, this leaves Position after the 8 bytes it consumed, so repeated calls
        /// walk forward through the data.
        /// </summary>
        public double ReadDouble()
        {
            return BitConverter.ToDouble(Read(8), 0);
        }
        /// <summary>
        /// Peek form of ReadDouble: it saves Position, reads 8 bytes and seeks back.
        /// </summary>
        public double GetDouble()
        {
            long pos = Position;
            double d = BitConverter.ToDouble(Read(8), 0);
            Position = pos;
            return d;
        }
        /// <summary>
        /// Reads a double at absolute offset pos and puts the previous Position back afterwards.
        /// </summary>
        public double GetDouble(long pos)
        {
            long pos_string = Position;
            Position = pos;
            double d = BitConverter.ToDouble(Read(8), 0);
            Position = pos_string;
            return d;
        }
        public void WriteDouble(double d)
        {
            Write(BitConverter.GetBytes(d));
        }
        public void SetDouble(double d)
        {
            Set(BitConverter.GetBytes(d));
        }
        public void SetDouble(double d, long pos)
        {
            Set(BitConverter.GetBytes(d), pos);
        }
        /// <summary>
        /// Memory is set to null after closing it, so a second Close, for example from Dispose
        /// after an explicit Close, does nothing.
        /// </summary>
        public void Close()
        {
            if (Memory != null)
            {
                Memory.Close();
                Memory = null;
            }
        }
        /// <summary>
        /// Dispose only delegates to Close, so a using block and a manual Close have the same
        /// effect.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
    /// <summary>
    /// Growable in-memory byte store with a cursor. _Position is a long, but every list access
    /// casts it to int, so offsets beyond int range cannot be reached.
    /// </summary>
    public sealed class AMemory : IAMemory
    {
        /// <summary>
        /// The cursor can point past Length, since neither the Position setter nor Skip checks it.
        /// Writes then throw, and Read reports the position in its message.
        /// </summary>
        private long _Position;
        private List<byte> _LstByte;
        /// <summary>
        /// No bounds check here; the write and read methods handle a cursor outside 0..Length.
        /// </summary>
        public long Position {
            get{return _Position;}
            set { _Position = value; }}
        /// <summary>
        /// Length is always the live Count of the list, so it changes with every append, Insert,
        /// Delete or Clear.
        /// </summary>
        public long Length {
            get { return _LstByte.Count; }}
        /// <summary>
        /// Assigning a new list swaps the whole buffer but leaves _Position unchanged, so the
        /// cursor may no longer fit the new contents.
        /// </summary>
        public List<byte> LstByte {
            get { return _LstByte;}
            set{_LstByte = value;}}
        public AMemory()
        {
            LstByte = new List<byte>();
        }
        /// <summary>
        /// A null array gives an empty buffer. Otherwise the bytes are copied into a new list, so
        /// later changes to ba do not reach this buffer.
        /// </summary>
        public AMemory(byte[] ba)
        {
            if (ba == null)
            {
                LstByte = new List<byte>();
            }
            else
            {
                LstByte = new List<byte>(ba);
            }
        }
        /// <summary>
        /// The start position is applied only when the buffer has bytes. With null or an empty
        /// array, _Position stays 0 whatever pos is.
        /// </summary>
        public AMemory(byte[] ba, long pos)
        {
            if (ba == null)
            {
                LstByte = new List<byte>();
            }
            else
            {
                LstByte = new List<byte>(ba);
            }
            if (LstByte.Count > 0){
                _Position = pos;
            }
        }
        /// <summary>
        /// A non-null list is used directly, not copied. The caller and this AMemory share one
        /// list, and writes here are visible through the caller's reference.
        /// </summary>
        public AMemory(List<byte> LstByte)
        {
            if (LstByte == null)
            {
                this.LstByte = new List<byte>();
            }else{
                this.LstByte = LstByte;
            }
        }
        /// <summary>
        /// Empties the list and rewinds the cursor, so the next write appends at index 0.
        /// </summary>
        public void Clear()
        {
            LstByte.Clear();
            _Position = 0;
        }
        /// <summary>
        /// Writes one byte at the cursor, overwriting an existing byte or appending at the end, and
        /// returns the new cursor.
        /// </summary>
        public long WriteByte(byte b)
        {
            // An empty buffer always appends, whatever _Position holds. For example, Count 0 with
            // Position 5 puts the byte at index 0 and sets Position to 1.
            if (LstByte.Count == 0)
            {
                LstByte.Add((byte)b);
                _Position = LstByte.Count;
            }
            else
            {
            // Cursor at the end: the list grows by one and the cursor follows it.
            if (_Position == LstByte.Count)
                {
                    LstByte.Add((byte)b);
                    _Position = LstByte.Count;
                }else{
                    // Cursor inside the data: the byte at that index is replaced and the length
                    // does not change.
                    if (_Position < LstByte.Count)
                    {
                        LstByte[(int)_Position] = b;
                        _Position++;
                    }else{
                        // Only a cursor beyond Count reaches this throw. The message carries the
                        // byte, the position and the count for diagnosis.
                        throw new System.Exception("Error WriteByte b=" + b.ToString() + " Position=" + _Position.ToString() + " LstByte.Count=" + LstByte.Count.ToString());
                    }
                }
            }
            return _Position;
        }
        /// <summary>
        /// Writes ba starting at the cursor. It overwrites existing bytes first, appends whatever
        /// is left, and returns the cursor just past the last written byte.
        /// </summary>
        public long Write(byte[] ba)
        {
            // An empty buffer appends the whole array and ignores any earlier cursor value, like
            // WriteByte.
            if (LstByte.Count == 0)
            {
                LstByte.AddRange(ba);
                _Position = LstByte.Count;
            }
            else
            {
                if (_Position == LstByte.Count)
                {
                    LstByte.AddRange(ba);
                    _Position = LstByte.Count;
                }else{
                    // Example with Count 5, Position 3 and a 4-byte ba. Indices 3 and 4 get ba[0]
                    // and ba[1], the loop ends at Position 5, ba[2] and ba[3] are appended, and
                    // the method returns 7.
                    if(_Position<LstByte.Count){
                        int i = 0;
                        while(_Position<LstByte.Count){
                            LstByte[(int)_Position]=ba[i++];
                            // Early exit when ba ends inside the existing data. With Count 5,
                            // Position 3 and 2 bytes, index 3 gets ba[0], index 4 gets ba[1], i
                            // reaches 2 and 5 is returned.
                            if (i == ba.Length){
                                return ++_Position;
                            }
                            _Position++;
                        }
                        // The remaining bytes go on the end of the list, and the cursor is then
                        // set to the new Count.
                        for(;i<ba.Length;i++){
                            LstByte.Add(ba[i]);
                        }
                        _Position = LstByte.Count;
                    }else{
                        throw new System.Exception("Error Write Position=" + _Position.ToString() + " LstByte.Count=" + LstByte.Count.ToString());
                    }
                }
            }
            return _Position;
        }
        /// <summary>
        /// Same overwrite-then-append scheme as Write(byte[]), but with len zero bytes. It reserves
        /// space, for example for a field whose value is set later.
        /// </summary>
        public long Write(long len)
        {
            if (LstByte.Count == 0)
            {
                LstByte.AddRange(new byte[len]);
                _Position = LstByte.Count;
            }else{
                if (_Position == LstByte.Count)
                {
                    LstByte.AddRange(new byte[len]);
                    _Position = LstByte.Count;
                }else{
                    if (_Position < LstByte.Count)
                    {
                        int i = 0;
                        while (_Position < LstByte.Count)
                        {
                            LstByte[(int)_Position] = 0;
                            // i counts bytes zeroed so far. Example with Count 5, Position 3 and
                            // len 1: index 3 is zeroed, i becomes 1, which equals len, and 4 is
                            // returned.
                            if (++i == len)
                            {
                                return ++_Position;
                            }
                            _Position++;
                        }
                        // Example with Count 5, Position 3 and len 4: indices 3 and 4 are zeroed
                        // with i at 2, then 2 more zeros are appended, giving Count 7 and cursor
                        // 7.
                        for (; i < len; i++)
                        {
                            LstByte.Add(0);
                        }
                        _Position = LstByte.Count;
                    }else{
                        throw new System.Exception("Error Reserve Position=" + _Position.ToString() + " LstByte.Count=" + LstByte.Count.ToString());
                    }
                }
            }
            return _Position;
        }
        /// <summary>
        /// Returns the byte at the cursor and advances it. Only emptiness is checked here; a cursor
        /// at or past Count is left to the List indexer.
        /// </summary>
        public byte ReadByte()
        {
            if (LstByte.Count > 0)
            {
                return LstByte[(int)(_Position++)];
            }else{
                throw new System.Exception("Error AStream.AMemory.ReadByte: is empty");
            }
        }
        /// <summary>
        /// Copies length bytes from the cursor into a new array and advances the cursor by length.
        /// </summary>
        public byte[] Read(long length)
        {
            // The array is sized before validation. A length of 0 on a non-empty buffer passes
            // every check and returns an empty array.
            byte[] ba = new byte[length];
            if (LstByte.Count == 0)
            {
                throw new System.Exception("Error AStream.AMemory.Read: LstByte.Count == 0 Position=" + _Position.ToString());
            }
            // A request larger than the whole buffer is rejected before any position is
            // considered.
            if (LstByte.Count < length)
            {
                throw new System.Exception("Error AStream.AMemory.Read: LstByte.Count < length LstByte.Count=" + LstByte.Count + " length=" + length + " Position=" + _Position);
            }
            if (LstByte.Count < _Position)
            {
                throw new System.Exception("Error AStream.AMemory.Read: LstByte.Count < Position LstByte.Count=" + LstByte.Count + " Position=" + _Position);
            }
            // Rejects reads that would run past the end. Example: Count 10, Position 8 and length
            // 4 leave only 2 bytes, so it throws.
            if (LstByte.Count - _Position < length)
            {
                throw new System.Exception("Error AStream.AMemory.Read: LstByte.Count - _Position < length LstByte.Count=" + LstByte.Count + " _Position=" + _Position + " length=" + length);
            }
            // CopyTo takes int arguments, so both the offset and the count are narrowed from long
            // here.
            LstByte.CopyTo((int)_Position, ba, 0, ba.Length);
            _Position += length;
            return ba;
        }
        /// <summary>
        /// Inserts ba at the cursor and shifts the following bytes right. The cursor does not move,
        /// so the next read returns the inserted bytes.
        /// </summary>
        public void Insert(byte[] ba)
        {
            if (Position > Length)
            {
                throw new System.Exception("Error AStream.Insert Position>Length Position=" + Position + " Length=" + Length);
            }
            else
            {
                // Position equal to Length is allowed and acts as an append. Only a cursor beyond
                // Length is rejected above.
                LstByte.InsertRange((int)_Position, ba);
            }
        }
        /// <summary>
        /// Same as Insert(byte[]) but with len zero bytes. Length grows by len and the cursor stays
        /// put.
        /// </summary>
        public void Insert(long len)
        {
            if (Position > Length)
            {
                throw new System.Exception("Error AStream.Insert Position>Length Position=" + Position + " Length=" + Length);
            }
            else
            {
                LstByte.InsertRange((int)_Position, new byte[len]);
            }
        }
        /// <summary>
        /// Removes count bytes starting at the cursor and closes the gap; the cursor does not move.
        /// Range errors come from List.RemoveRange itself.
        /// </summary>
        public void Delete(long count)
        {
            LstByte.RemoveRange((int)_Position, (int)count);
        }
        /// <summary>
        /// Moves the cursor by length, which may be negative. The only check is that the buffer is
        /// not empty, and there is no comparison with Length.
        /// </summary>
        public void Skip(long length)
        {
            if (LstByte.Count > 0)
            {
                _Position += length;
            }
            else
            {
                throw new System.Exception("Error AStream.AMemory.Skip: is empty");
            }
        }
        /// <summary>
        /// Returns a copy of the contents. An empty buffer throws instead of returning a
        /// zero-length array.
        /// </summary>
        public byte[] ToArray()
        {
            if (LstByte.Count > 0)
            {
                return LstByte.ToArray();
            }
            else
            {
                throw new System.Exception("Error AStream.AMemory.ToArray: is empty");
            }
        }
        /// <summary>
        /// Clears the list and drops the reference. Any later member that touches LstByte will then
        /// dereference null. The null check makes repeated Close calls harmless.
        /// </summary>
        public void Close()
        {
            if (_LstByte != null)
            {
                _LstByte.Clear();
                _LstByte = null;
            }
        }
    }
    public sealed partial class AssociateIndex : IDisposable
    {// Работа с кучей-таблицей-хранилищем
        /// <summary>
        /// Every header, theme and associate operation in this class reads or writes through this
        /// one AttributeReader.
        /// </summary>
        public AttributeReader Blocks;
        private object locker = new object();
        public List<TreeNode.ListNode> LstLCrypt;
        private bool fBusy = false;
        /// <summary>
        /// Three ways to build the backing reader: from an open AStream, from a raw byte array, or
        /// from a TreeNode together with a mode value. All the public members work the same way
        /// afterwards.
        /// </summary>
        public AssociateIndex(AStream As)
        {
            Blocks = new AttributeReader(As);
        }
        public AssociateIndex(byte[] ba)
        {
            Blocks = new AttributeReader(ba);
        }
        public AssociateIndex(TreeNode C, ushort mode)
        {
            Blocks = new AttributeReader(C, mode);
        }
        // Читает заголовок
        public string Name
        {
            get
            {
                // Pattern shared by every public member below. SetBusy runs before the work, and
                // ResetBusy runs in finally, so it also runs when the helper or SetBusy throws.
                try
                {
                    SetBusy();
                    return _Name();
                }
                catch (Exception E)
                {
                    // The wrapper keeps only the message text. The original exception is not
                    // passed as inner, so its type and stack trace are lost to callers.
                    throw new Exception("Error RCC.Name " + E.Message);
                }
                finally { ResetBusy(); }
            }
        }
        public string Type
        {
            get
            {
                try
                {
                    SetBusy();
                    // The header fields are each read at index 0 by a different AttributeReader
                    // method: Read_text for Name, Read_t for Type, Read_n for Note, Read_k for Key
                    // and Read_l for Length.
                    return _Type();
                }
                catch (Exception E)
                {
                    throw new Exception("Error RCC.Type " + E.Message);
                }
                finally { ResetBusy(); }
            }
        }
        public string Note
        {
            get
            {
                try
                {
                    SetBusy();
                    return _Note();
                }
                catch (Exception E)
                {
                    throw new Exception("Error RCC.Note " + E.Message);
                }
                finally { ResetBusy(); }
            }
        }
        public string Key
        {// Читаем ключ для дырочек если есть
            get
            {
                try
                {
                    SetBusy();
                    return _Key();
                }
                catch (Exception E)
                {
                    throw new Exception("Error RCC.Key " + E.Message);
                }
                finally { ResetBusy(); }
            }
        }
        public string Length
        {// Длина файла
            // при создании Direct false, когда не известна длина mode==8
            // при create file Length = 0 не закрытый файл
            // если Length != 0 то это закрывшийся файл
            get
            {
                try
                {
                    SetBusy();
                    // The length comes back as a string, not a number, so callers must parse it
                    // themselves.
                    return _Length();
                }
                catch (Exception E)
                {
                    throw new Exception("Error RCC.Length " + E.Message);
                }
                finally { ResetBusy(); }
            }
        }
        public List<ushort> LstMode
        {// output: List<ushort> [0]-Blocks [1]-ckbXYId [2]-ckbIdPos [3]-ckbAssociate
            get
            {
                try
                {
                    SetBusy();
                    // Gives the modes of the main block and of the three sub-blocks, in the order
                    // listed in the existing comment.
                    return _LstMode();
                }
                catch (Exception E)
                {
                    throw new Exception("Error RCC.LstMode " + E.Message);
                }
                finally { ResetBusy(); }
            }
        }
        private string _Name()
        {
            return Blocks.Read_text(0);
        }
        private string _Type()
        {
            return Blocks.Read_t(0);
        }
        private string _Note()
        {
                return Blocks.Read_n(0);
        }
        private string _Key()
        {
                return Blocks.Read_k(0);
        }
        private string _Length()
        {
                return Blocks.Read_l(0);
        }
        /// <summary>
        /// Builds the mode list. Each sub-block is extracted from Blocks by its own helper and
        /// wrapped in a temporary AttributeReader just to read its mode.
        /// </summary>
        private List<ushort> _LstMode()
        {
            List<ushort> LstMode = new List<ushort>();
            LstMode.Add((ushort)Blocks.GetMode());
            // The order of the Add calls sets the list indexes: XYId at 1, IdPos at 2 and
            // Associate at 3. Reordering them would shift what callers read at each index.
            LstMode.Add((ushort)(new AttributeReader(_GetXYId(Blocks)).GetMode()));
            LstMode.Add((ushort)(new AttributeReader(_GetIdPos(Blocks)).GetMode()));
            LstMode.Add((ushort)(new AttributeReader(_GetAssociate(Blocks)).GetMode()));
            return LstMode;
        }
        /// <summary>
        /// The string overloads reject a null theme before delegating. That null error is then
        /// wrapped like any other failure.
        /// </summary>
        public void AddTheme(string theme)
        {// Add theme She have't a note.
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _AddTheme(theme, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AddTheme(theme) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public void AddTheme(string theme, string note)
        {// Add theme
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _AddTheme(theme, note, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AddTheme(theme,note) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Unlike the string overloads, there is no null check here, so a null array goes straight
        /// to _AddTheme.
        /// </summary>
        public void AddTheme(byte[] baTheme)
        {// Add theme
            try
            {
                SetBusy();
                _AddTheme(baTheme, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AddTheme(baTheme) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public void DeleteTheme(string theme)
        {
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _DeleteTheme(theme, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.DeleteTheme(theme) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Only new_theme is checked for null; old_theme is passed to _RenameTheme as is.
        /// </summary>
        public void RenameTheme(string old_theme, string new_theme)
        {
            try
            {
                SetBusy();
                if (new_theme == null) { throw new Exception("new_theme == null"); }
                _RenameTheme(old_theme, new_theme, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.RenameTheme(old_theme, new_theme) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Same as the two-argument rename, but it also passes a new note. Only new_theme is
        /// checked.
        /// </summary>
        public void RenameTheme(string old_theme, string new_theme, string new_note)
        {
            try
            {
                SetBusy();
                if (new_theme == null) { throw new Exception("new_theme == null"); }
                _RenameTheme(old_theme, new_theme, new_note, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.RenameTheme(old_theme, new_theme, new_note) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Lists the themes as a TreeNode laid out as the existing comment describes; the building
        /// is done by _LstTheme.
        /// </summary>
        public TreeNode LstTheme()
        {// output: TreeNode [count]Type string [long]id [int]size [R]dt [string]name
            try
            {
                SetBusy();
                return _LstTheme(this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.LstTheme " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Returns the theme's stored bytes as _GetTheme produces them.
        /// </summary>
        public byte[] GetTheme(string theme)
        {// Doesn't decrypt associates
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _GetTheme(theme, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.GetTheme " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// The two AddToCrypt overloads differ only in input type, RawAttribute or Neuron. Both
        /// pass X and Y through and return the long given by _AddToCrypt.
        /// </summary>
        public long AddToCrypt(TreeNode.RawAttribute R, long X, long Y)
        {// Add record in table CRYPT input: TreeNode.RawAttribute, X, Y
            try
            {
                SetBusy();
                return _AddToCrypt(R, X, Y, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AddToCrypt(R, X, Y)" + E.Message);
            }
            finally { ResetBusy(); }
        }
        public long AddToCrypt(TreeNode.Neuron A, long X, long Y)
        {// Add record in table CRYPT input: TreeNode.Neuron, X, Y
            try
            {
                SetBusy();
                return _AddToCrypt(A, X, Y, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AddToCrypt(A, X, Y)" + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Goes through _ReserveToCrypt rather than _AddToCrypt, with the same X and Y inputs and a
        /// long result.
        /// </summary>
        public long ReserveToCrypt(TreeNode.RawAttribute R, long X, long Y)
        {// Reserve a record in table CRYPT and insert RawAttribute input: TreeNode.RawAttribute, X, Y
            try
            {
                SetBusy();
                return _ReserveToCrypt(R, X, Y, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.ReserveToCrypt(R,X,Y) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// The return type is object, so callers have to test the runtime type to tell the two
        /// results in the existing comment apart.
        /// </summary>
        public object ReadFromCrypt(long id)
        {// output: TreeNode.RawAttribute if attr&(ushort)0x40<0x40 | TreeNode.Neuron if attr&(ushort)0x40 == 0x40
            try
            {
                SetBusy();
                return _ReadFromCrypt(id, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.ReadFromCrypt " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Separate entry point that goes through _ReadAttrWithout_bFromCrypt; like ReadFromCrypt,
        /// it returns an untyped object.
        /// </summary>
        public object ReadAttrWithout_bFromCrypt(long id)
        {
            try
            {
                SetBusy();
                return _ReadAttrWithout_bFromCrypt(id, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.ReadAttrWithout_bFromCrypt(id) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Passes mask_content unchecked to _GetLstCryptByMask and returns its TreeNode of ids.
        /// </summary>
        public TreeNode GetLstCryptByMask(byte[] mask_content)
        {// output: TreeNode[i] type long id position in table CRYPT
            try
            {
                SetBusy();
                return _GetLstCryptByMask(mask_content, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.GetLstCryptByMask(mask_content) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        // Read file Long
        public long SearchXYId(long X, long Y)
        {
            try
            {
                SetBusy();
                return _SearchXYId(X, Y, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchXYId " + E.Message);
            }
            finally { ResetBusy(); }
        }
        // Function working with associates and records content
        public TreeNode AllAssociate(string theme)
        {
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _AllAssociate(theme, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AllAssociate(theme) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Same entry pattern as AllAssociate, with an extra contains byte array handed to the
        /// helper unchecked.
        /// </summary>
        public TreeNode AllAssociateByContains(string theme, byte[] contains)
        {// output: TreeNode[i] type long id are treated Neuron[i] type byte[] associate Neuron[i] type List<long> L
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _AllAssociateByContains(theme, contains, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AllAssociateByContains(theme,contains) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Like AllAssociateByContains, but filters with a string mask, which is also passed
        /// unchecked.
        /// </summary>
        public TreeNode AllAssociateByMask(string theme, string mask)
        {// output: TreeNode[i] type long id are treated Neuron[i] type byte[] associate Neuron[i] type List<long> L
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _AllAssociateByMask(theme, mask, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AllAssociateByMask(theme,mask) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Two overloads: this one takes every associate of the theme, and the next one narrows the
        /// result to one associate.
        /// </summary>
        public TreeNode LstAllAssociate(string theme)
        {// Reading all associate. Needs not to read a file Long. output type byte[] associate type List<long> L
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _LstAllAssociate(theme, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.LstAllAssociate(theme) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public TreeNode LstAllAssociate(string theme, byte[] associate)
        {// Reading an associate by record. Needs not to read a file Long.
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _LstAllAssociate(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.LstAllAssociate(theme, associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Returns one id per input record, as the existing comment states; the list comes from
        /// _AssociateToCrypt.
        /// </summary>
        public List<long> AssociateToCrypt(TreeNode CGroupContent)
        {// Add records to the table CRYPT. input: TreeNode[i] type byte[] content. output id for all input records
            try
            {
                SetBusy();
                return _AssociateToCrypt(CGroupContent, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AssociateToCrypt(CGroupContent) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Both Associate overloads and ReAssociate pass theme, associate and content groups to
        /// their helpers. The differences in what gets written are handled there.
        /// </summary>
        public void Associate(string theme, byte[] associate, TreeNode CGroupContent)
        {// First, there is writing associate with an empty list of numbers. Afterwards, the numbers are recorded in IDPOS
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _Associate(theme, associate,CGroupContent, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.Associate(theme, associate, CGroupContent) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public void ReAssociate(string theme, byte[] associate, TreeNode CGroupContent)
        {// Overwrites the associate. Doesn't write data to the table CRYPT. the empty assosiative is replaced by a new associative.
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _ReAssociate(theme, associate, CGroupContent, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.ReAssociate(theme, associate, CGroupContent) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Takes ready-made ids in GroupId instead of content. The existing comment gives the
        /// condition under which this is the right call rather than Associate.
        /// </summary>
        public void AssociateGroupId(string theme, byte[] associate, List<long> GroupId)
        {// Works when there is no data in the table CRYPT. Otherwise, it must be used Associate.
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _AssociateGroupId(theme, associate, GroupId, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AssociateGroupId(theme, associate, GroupId) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Single-id form of AssociateGroupId, handed to _AssociateId.
        /// </summary>
        public void AssociateId(string theme, byte[] associate, long id)
        {// Works when no table CRYPT or the input id already exists there and attr and ushort == 0x80
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _AssociateId(theme, associate, id, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AssociateId(theme, associate, id) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Handed to _AddAssociate with theme and associate only; no content or ids go with it.
        /// </summary>
        public void AddAssociate(string theme, byte[] associate)
        {// The function adds an empty associative, but this does not mean that there will be data in the table CRYPT.
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _AddAssociate(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.AddAssociate(theme, associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// There are three SearchFromCrypt overloads: by theme and associate, by one id, and by a
        /// list of ids. Each returns decrypted content.
        /// </summary>
        public List<byte[]> SearchFromCrypt(string theme, byte[] associate)
        {// output: List<byte[]> type byte[] decrypted content
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _SearchFromCrypt(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchFromCrypt(theme, associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Returns ids instead of content for the same theme and associate lookup.
        /// </summary>
        public List<long> SearchId(string theme, byte[] associate)
        {// output: List<long> type long id positions in the table CRYPT
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _SearchId(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchId " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Returns a list of id groups rather than a flat id list; a TreeNode-based overload
        /// appears further down.
        /// </summary>
        public List<List<long>> SearchLstGroupId(string theme, byte[] associate)
        {// Ищем список групп по ассоциативу
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _SearchLstGroupId(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchLstGroupId " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Single-id lookup through _SearchFromCrypt(id, this).
        /// </summary>
        public byte[] SearchFromCrypt(long id)
        {// output: byte[] type byte[] decrypted content
            try
            {
                SetBusy();
                return _SearchFromCrypt(id, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchFromCrypt(id) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// The two-argument call resolves to another SearchFromCrypt overload that takes the index
        /// object, not to this method again. SetBusy still brackets it like the others.
        /// </summary>
        public List<byte[]> SearchFromCrypt(List<long> LstId)
        {
            try
            {
                SetBusy();
                return SearchFromCrypt(LstId, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchFromCrypt(LstId) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Reads a group of ids back as a TreeNode of content.
        /// </summary>
        public TreeNode SearchGroupFromCrypt(List<long> GroupId)
        { // output: TreeNode[i] type byte[] content
            try
            {
                SetBusy();
                return _SearchGroupFromCrypt(GroupId, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchGroupFromCrypt(GroupId) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Converts the ListNode to a List&lt;long&gt; with Utl_LtoLstId and then takes the same
        /// path as the List&lt;long&gt; overload.
        /// </summary>
        public TreeNode SearchGroupFromCrypt(TreeNode.ListNode Lgid)
        { // output: TreeNode[i] type byte[] content
            try
            {
                SetBusy();
                return _SearchGroupFromCrypt(Utl_LtoLstId(Lgid), this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchGroupFromCrypt(Lgid) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Delegates to GetByTheme instead of an underscore helper; the busy wrapping and error
        /// wrapping stay the same.
        /// </summary>
        public TreeNode Get(string theme, byte[] associate)
        {// Выдает избранный ассоциатив плюс все ассоциативы находящиеся в найденых группах
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return GetByTheme(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.Get(theme, associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Both the start associate and the separator sep are passed unchecked to _LstAssociate.
        /// </summary>
        public TreeNode LstAssociate(string theme, byte[] associate, byte[] sep)
        {// Выдает ассоциаты которые заключены между associate и sep.
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _LstAssociate(theme, associate, sep, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.LstAssociate(theme, associate, sep) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Getter and setter pairs for the sub-blocks come as method overloads. The no-argument
        /// form returns an AttributeReader, and the one-argument form hands one back for storing.
        /// </summary>
        public AttributeReader CkbAssociate()
        {
            try
            {
                SetBusy();
                return _CkbAssociate(this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.CkbAssociate " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public void CkbAssociate(AttributeReader ckbAssociate)
        {
            try
            {
                SetBusy();
                _CkbAssociate(ckbAssociate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.CkbAssociate(ckbAssociate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Same getter and setter pairing for the IdPos block, through _CkbIdPos.
        /// </summary>
        public AttributeReader CkbIdPos()
        {
            try
            {
                SetBusy();
                return _CkbIdPos(this);

            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.CkbIdPos " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public void CkbIdPos(AttributeReader ckbIdPos)
        {
            try
            {
                SetBusy();
                _CkbIdPos(ckbIdPos, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.CkbIdPos(ckbIdPos) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// The XYId pair uses OpenXYIdBlock and SaveXYIdBlock instead of the _Ckb naming, but the
        /// busy and error wrapping is identical.
        /// </summary>
        public AttributeReader CkbXYId()
        {
            try { 
                SetBusy();
                return OpenXYIdBlock(this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.CkbXYId " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public void CkbXYId(AttributeReader ckbXYId)
        {
            try
            {
                SetBusy();
                SaveXYIdBlock(ckbXYId, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.CkbXYId(ckbXYId) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Delegates to AddGroupIds. Cpar must follow the nested theme, associate and number layout
        /// in the existing comment, and GroupId is passed along with it.
        /// </summary>
        public List<long> Add(TreeNode Cpar, List<long> GroupId)
        {// Если в котором типе ассоциативов заведомо нет данных в CRYPT
            // Если уже есть в CRYPT. для SearchLstGroupId надо использовать Get
            // TreeNode.Get(I)==[1]Get(I)Type=="string":Theme->[2]Get(I)Type==AByte:Parameter(AssociateType==AByte?*)->[3]Get(I)Type==AULongZ:Parameter
            try
            {
                SetBusy();
                return AddGroupIds(Cpar,GroupId,this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.Add(Cpar,GroupId) "+E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Takes the same nested TreeNode layout as Add but no GroupId, and returns the list of
        /// longs from _Associate.
        /// </summary>
        public List<long> Associate(TreeNode Cpar)
        {// Создает ассоциативы
            // TreeNode.Get(I)==[1]Get(I)Type=="string":Theme->[2]Get(I)Type==AByte:Parameter(associate)->[3]Get(I)Type==AULongZ:Parameter
            try
            {
                SetBusy();
                return _Associate(Cpar, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.Associate(Cpar)" + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// The associate parameter here is several associates joined by 0x00 bytes, as the existing
        /// comment shows, and all are looked up in one call.
        /// </summary>
        public List<List<long>> SearchLstGroupId(TreeNode CLstAssociate)
        {
            // TreeNode.Get(I)==[1]Get(I)Type=="string":Theme->[2]Get(I)Type==AByte:Parameter(associate)
            // (where AByte - массив ассоциативов т.е. AByte/0x00/AByte/0x00/AByte/0x00)
            try
            {
                SetBusy();
                return _SearchLstGroupId(CLstAssociate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchLstGroupId(CLstAssociate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// The search and next forms take the same TreeNode input, so a caller can use the result
        /// of one as input to the next and step through associates.
        /// </summary>
        public TreeNode SearchLstAssociate(TreeNode CLstAssociateInput)
        {// Отражает ассоциатив ближний к входному
            // TreeNode.Get(I)==[1]Get(I)Type=="string":Theme->[2]Get(I)Type==AByte:Parameter(associate)
            try
            {
                SetBusy();
                return _SearchLstAssociate(CLstAssociateInput, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.SearchLstAssociate(CLstAssociateInput) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public TreeNode NextLstAssociate(TreeNode CLstAssociateInput)
        {// Как SearchLstAssociate но отражает следующий ассоциатив
            try
            {
                SetBusy();
                return _NextLstAssociate(CLstAssociateInput, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.NextLstAssociate(CLstAssociateInput) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Resolves the associates for a ListNode of group ids within one theme; theme is checked
        /// for null, Lgid is not.
        /// </summary>
        public TreeNode GetLstAssociate(string theme, TreeNode.ListNode Lgid)
        {
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _GetLstAssociate(theme, Lgid, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.GetLstAssociate(theme, Lgid) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Answers with a bool from _IsAssociate; a failure inside still surfaces as a wrapped
        /// exception, not as false.
        /// </summary>
        public bool IsAssociate(string theme, byte[] associate)
        {// Указывает есть ли такой ассоциатив в наличии
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                return _IsAssociate(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.IsAssociate(theme,associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// ClearAssociate and DeleteAssociate both take theme and associate. What each removes is
        /// decided in their helpers, as the existing comments describe.
        /// </summary>
        public void ClearAssociate(string theme, byte[] associate)
        {// Очищает ассоциатив и на 100% его удаляет
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _ClearAssociate(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.ClearAssociate(theme,associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        public void DeleteAssociate(string theme, byte[] associate)
        {// Очищает ассоциатив и удаляет num
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _DeleteAssociate(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.DeleteAssociate(theme,associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Passes the old and new associate arrays unchecked. Only theme is tested for null.
        /// </summary>
        public void RenameAssociate(string theme, byte[] associate_old, byte[] associate_new)
        {// Переименовывает ассоциатив.
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _RenameAssociate(theme, associate_old, associate_new, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.RenameAssociate(theme, associate_old, associate_new) " + E.Message);
            }
            finally { ResetBusy(); }
        }
        /// <summary>
        /// Removes whole groups found through the associate, using _DeleteByAssociate under the
        /// same busy and error wrapping as every other member.
        /// </summary>
        public void DeleteByAssociate(string theme, byte[] associate)
        {// Удаляет группы по ассоциативу
            try
            {
                SetBusy();
                if (theme == null) { throw new Exception("theme == null"); }
                _DeleteByAssociate(theme, associate, this);
            }
            catch (Exception E)
            {
                throw new Exception("Error RCC.DeleteByAssociate(theme,associate) " + E.Message);
            }
            finally { ResetBusy(); }
        }
    }
}
