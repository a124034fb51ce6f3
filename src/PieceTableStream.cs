using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Representa un buffer con soporte de ajusting automático de su tamaño y preservacion de datos.
/// </summary>
public sealed class PieceTableStream : IByteStream, IDisposable
{
    /// <summary>
    /// Ruta del archivo subyacente.
    /// </summary>
    private string fileName;

    /// <summary>
    /// El stream subyacente.
    /// </summary>
    private Stream stream;

    /// <summary>
    /// Bloques de memoria y/o del archivo subyacente.
    /// </summary>
    private NodeList dataBlock;

    /// <summary>
    /// Tamaño de caraga actual.
    /// </summary>
    private long dataSize;

    /// <summary>
    /// Indica si el búfer está en modo de sólo lectura.
    /// </summary>
    private bool isReadOnly;

    /// <summary>
    /// Cuando cambia el tamaño de la carga.
    /// </summary>
    private EventHandler lengthChanged = null;

    /// <summary>
    /// Cuando cambia el contenido de la carga.
    /// </summary>
    private EventHandler changed = null;

    /// <summary>
    /// Crea una nueva instancia de la clase <see cref="PieceTableStream"/>.
    /// </summary>
    /// <param name="fileName">Ruta del archivo representado por esta instancia.</param>
    /// <remarks>Por defecto se carga en modo de lectura y escritura.</remarks>
    public PieceTableStream(string fileName)
        : this(fileName, false)
    {
    }

    /// <summary>
    /// Crea una nueva instancia de la clase <see cref="PieceTableStream"/>.
    /// </summary>
    /// <param name="fileName">Ruta del archivo representado por esta instancia.</param>
    /// <param name="readOnly">Indica si el archivo será de sólo lectura.</param>
    public PieceTableStream(string fileName, bool readOnly)
    {
        this.fileName = fileName;

        // Writable buffers let other processes read the file but not write it. Read-only buffers
        // let others keep writing it.
        if (!readOnly)
            this.stream = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
        else
            this.stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        this.isReadOnly = readOnly;

        // The whole file starts as one range, so the length equals the stream length until the
        // first edit.
        this.InitBlocks();
    }

    /// <summary>
    /// Crea una nueva instancia de la clase <see cref="PieceTableStream"/>.
    /// </summary>
    /// <param name="stream">El flujo representado por este <see cref="PieceTableStream">objeto</see>.</param>
    public PieceTableStream(Stream stream)
    {
        if (stream == null) throw new ArgumentNullException("stream");
        // Seeking is required because file ranges are read and moved by absolute stream offset.
        if (!stream.CanSeek) throw new ArgumentException("Se necesita un stream capaz de realizar seek para este cometido.");

        this.stream = stream;
        // A stream that cannot be written makes the buffer read-only. IsDirty then always returns
        // false and Save throws.
        this.isReadOnly = !stream.CanWrite;

        this.InitBlocks();
    }

    /// <summary>
    /// Es desencadenado cuando el tamaño de la carga ha cambiado.
    /// </summary>
    public event EventHandler LengthChanged
    {
        // This is a lock-free subscribe. It retries until the delegate swapped in was built from
        // the value still stored, so concurrent add and remove calls never lose a handler.
        add { EventHandler original, current; do { original = this.lengthChanged; EventHandler value2 = (EventHandler)Delegate.Combine(original, value); current = Interlocked.CompareExchange(ref this.lengthChanged, value2, original); } while (current != original); }
        remove { EventHandler original, current; do { original = this.lengthChanged; EventHandler value2 = (EventHandler)Delegate.Remove(original, value); current = Interlocked.CompareExchange(ref this.lengthChanged, value2, original); } while (current != original); }
    }

    public void Subscribe(EventHandler handler) { this.LengthChanged += handler; }

    public void Unsubscribe(EventHandler handler) { this.LengthChanged -= handler; }

    /// <summary>
    /// Es desencadenado cuando el contenido de la carga ha cambiado.
    /// </summary>
    public event EventHandler Changed
    {
        // Same compare-and-swap loop as LengthChanged.
        add { EventHandler original, current; do { original = this.changed; EventHandler value2 = (EventHandler)Delegate.Combine(original, value); current = Interlocked.CompareExchange(ref this.changed, value2, original); } while (current != original); }
        remove { EventHandler original, current; do { original = this.changed; EventHandler value2 = (EventHandler)Delegate.Remove(original, value); current = Interlocked.CompareExchange(ref this.changed, value2, original); } while (current != original); }
    }

    /// <summary>
    /// Lee un byte escrito en la posición indicada.
    /// </summary>
    /// <param name="pos">Posición desde el inicio.</param>
    /// <returns>El byte situado en dicha posición.</returns>
    public byte ReadByte(long pos)
    {
        long bOffset;
        // bOffset is where the block starts in the logical content, so pos - bOffset is the index
        // inside that block. For a file range that index is added to the range's stream offset.
        var block = this.BlockAt(pos, out bOffset);

        var fileBlock = block as OffsetRange;
        if (fileBlock != null)
            return this.ReadByteFromStream(fileBlock.GetOffset() + pos - bOffset);

        var memBlock = (ByteBufferValue)block;
        return memBlock.GetBytes()[pos - bOffset];
    }

    /// <summary>
    /// Escribe en la posición indicada un byte específico.
    /// </summary>
    /// <param name="pos">Posición desde el inicio.</param>
    /// <param name="val">Valor de 8 bits.</param>
    public void WriteByte(long pos, byte val)
    {
        try
        {
            long bOffset;
            var block = this.BlockAt(pos, out bOffset);

            // Si se trata de un bloque de memoria entonces simplemente
            // modificar dicho bloque, de lo contrario dividir el bloque
            // virtual e insertar dicha posición de memoria
            var memBlock = block as ByteBufferValue;
            if (memBlock != null)
            {
                memBlock.GetBytes()[pos - bOffset] = val;
                return;
            }

            var virtBlock = (OffsetRange)block;

            // Overwriting the first byte of a file range that follows a memory block
            // appends the byte there and drops that byte from the range, with no split.
            if (bOffset == pos && block.Previous != null)
            {
                if (block.Previous is ByteBufferValue) // Simplemente expandir el bloque anterior
                {
                    ((ByteBufferValue)block.Previous).Append(val);
                    virtBlock.Advance(1);

                    // A one-byte range is left empty here and is unlinked.
                    if (virtBlock.Extent() == 0)
                    {
                        this.dataBlock.Remove(virtBlock);
                    }

                    return;
                }
            }

            // Mirror case: the last byte of a range moves to the front of the following memory
            // block.
            if (bOffset + virtBlock.Extent() - 1 == pos && block.Next != null)
            {
                if (block.Next is ByteBufferValue) // Simplemente expandir el bloque siguiente
                {
                    ((ByteBufferValue)block.Next).Prepend(val);
                    virtBlock.TrimEnd(1);

                    if (virtBlock.Extent() == 0)
                    {
                        this.dataBlock.Remove(virtBlock);
                    }

                    return;
                }
            }

            // General case: the file range is split into the part before pos, a one-byte memory
            // block and the part after. Example: a range of 10 at stream offset 100, starting at
            // logical 0, written at 4, gives before = (100, 4) and after = (105, 5).
            OffsetRange before = null;

            if (pos > bOffset)
                before = new OffsetRange(virtBlock.GetOffset(), pos - bOffset);

            OffsetRange after = null;

            if (pos < bOffset + virtBlock.Extent() - 1)
                after = new OffsetRange(virtBlock.GetOffset() + pos - bOffset + 1, virtBlock.Extent() - (pos - bOffset + 1));

            // Replace returns the node now in the list. The neighbours are inserted relative to
            // it, so the order stays before, new byte, after.
            block = this.dataBlock.Replace(block, new ByteBufferValue(val));

            if (before != null)
                this.dataBlock.InsertBefore(block, before);

            if (after != null)
                this.dataBlock.InsertAfter(block, after);
        }
        finally
        {
            // Overwrites never change the length, so only Changed is raised. The finally block
            // raises it even when the write throws.
            this.OnChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Inserta en la posición indicada la secuencia de bytes.
    /// </summary>
    /// <param name="pos">Posición inicial.</param>
    /// <param name="val">La secuencia de bytes.</param>
    public void WriteBytes(long pos, byte[] val)
    {
        try
        {
            long bOffset;
            var block = this.BlockAt(pos, out bOffset);

            OffsetRange before, after;

            // Si se trata de un bloque de memoria entonces simplemente
            // insertar en dicho bloque, de lo contrario dividir el bloque
            // virtual e insertar un bloque de memoria
            var memBlock = block as ByteBufferValue;
            if (memBlock != null)
            {
                // Inserting into a memory block grows it in place and needs no split.
                memBlock.InsertBytes(pos - bOffset, val);
                return;
            }

            var virtBlock = (OffsetRange)block;

            // Inserting at the start of a file range that follows a memory block appends to that
            // block and keeps the range whole.
            if (bOffset == pos && block.Previous != null)
            {
                if (block.Previous is ByteBufferValue) // Simplemente expandir el bloque anterior
                {
                    var left = (ByteBufferValue)block.Previous;
                    left.InsertBytes(left.Extent(), val);
                    return;
                }
            }

            before = after = null;

            if (pos > bOffset)
                before = new OffsetRange(virtBlock.GetOffset(), pos - bOffset);

            // Nothing is overwritten, so the after part starts at pos itself and keeps every byte
            // from there. Example: a range of 10 at offset 100, insert at 4, gives before = (100,
            // 4) and after = (104, 6).
            if (pos < bOffset + virtBlock.Extent())
                after = new OffsetRange(virtBlock.GetOffset() + pos - bOffset, virtBlock.Extent() - (pos - bOffset));

            block = this.dataBlock.Replace(block, new ByteBufferValue(val));

            if (before != null)
                this.dataBlock.InsertBefore(block, before);

            if (after != null)
                this.dataBlock.InsertAfter(block, after);
        }
        finally
        {
            // The length grows by the inserted count, and both events fire from the finally block.
            this.dataSize += val.Length;
            this.OnLengthChanged(EventArgs.Empty);
            this.OnChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Elimina en la posición indicada la cantidad de bytes indicados.
    /// </summary>
    /// <param name="pos">Posición inicial.</param>
    /// <param name="len">Cantidad de bytes a eliminar.</param>
    public void WriteInt64(long pos, long len)
    {
        try
        {
            // len is copied because the loop counts it down, while the finally block still needs
            // the full amount.
            var length = len;
            long bOffset;
            var block = this.BlockAt(pos, out bOffset);

            while (length > 0 && block != null)
            {
                var removed = 0L; // Cantidad de bytes eliminados en la iteración actual
                var bSize = block.Extent(); // Tamaño del bloque
                // The following block is captured before removal, because removal may unlink the
                // current one.
                var succ = block.Next; // Bloque siguiente

                // Each block loses at most the bytes from pos to its end.
                removed = Math.Min(length, bSize - (pos - bOffset));
                block.Extent(pos - bOffset, removed); // Eliminar

                if (block.Extent() == 0) // Eliminar el bloque si la carga está vacía
                {
                    this.dataBlock.Remove(block);

                    // An empty list would make BlockAt return null. An empty memory block keeps at
                    // least one block present.
                    if (this.dataBlock.First() == null) // Si queda vacío entonces insertar un búfer de memoria vacío
                    {
                        this.dataBlock.AddFirst(new ByteBufferValue(new byte[0]));
                    }
                }

                length -= removed; // Sustraer la cantidad de bytes eliminados
                // After trimming, bOffset plus the remaining extent equals pos, so the next block
                // is entered at index 0. Example: blocks of 10 and 20, deleting 10 at 5. The first
                // block loses 5 and keeps 5, bOffset becomes 5, and the second block loses 5 from
                // its start.
                bOffset += block.Extent(); // Preparar el desplazamiento para el siguiente bloque

                block = length > 0 ? succ : null;
            }
        }
        finally
        {
            this.dataSize -= len;
            this.OnLengthChanged(EventArgs.Empty);
            this.OnChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Longitud de la carga.
    /// </summary>
    public long Length { get { return this.dataSize; } }

    /// <summary>
    /// Indica si el búfer se ha modificado con respecto al archivo.
    /// </summary>
    /// <returns>Indica si el búfer se ha modificado con respecto al archivo.</returns>
    public bool IsDirty()
    {
        if (this.isReadOnly) return false; // Si es sólo lectura entonces no habría razón para comprobar esto

        // Si el tamaño del stream es distinto al indicado
        // entonces está modificado
        if (this.dataSize != this.stream.Length)
            return true;

        long totalLength = 0;

        // Si se encuentran bloques que no son virtuales,
        // o bien que el desplazamiento indicado
        // sea distinto a la longitud total hasta el momento
        // entonces está modificado
        var block = this.dataBlock.First();
        while (block != null)
        {
            var vb = block as OffsetRange;

            if (vb == null)
                return true;

            // A file range whose stream offset differs from its logical position has been shifted
            // by an insert or delete before it.
            if (vb.GetOffset() != totalLength)
                return true;

            totalLength += block.Extent();

            block = block.Next;
        }

        // Si la longitud total es diferente al
        // tamaño del archivo entonces está modificado
        return totalLength != this.stream.Length;
    }

    /// <summary>
    /// Guarda el contenido al mismo archivo donde está ubicado.
    /// </summary>
    public void Save()
    {
        if (this.isReadOnly)
        {
            throw new OperationCanceledException("El búfer está en modo de sólo lectura.");
        }

        // The stream is grown first so that ranges moved towards the end have room to land.
        if (this.dataSize > this.stream.Length)
        {
            this.stream.SetLength(this.dataSize);
        }

        // Mover los bloques virtuales a su posición definitiva
        var pos = 0L;
        var blocks = this.dataBlock.First();
        OffsetRange vb;

        // All file ranges reach their final offsets before any memory block is written. Writing
        // memory first would overwrite file bytes that a range still has to copy.
        while (blocks != null)
        {
            if ((vb = blocks as OffsetRange) != null && vb.GetOffset() != pos)
                MoveVirtualDataBlock(vb, pos);
            pos += blocks.Extent();
            blocks = blocks.Next;
        }

        // Sobreescribir desde pos=0 el stream con cada bloque
        pos = 0L;
        blocks = this.dataBlock.First();

        ByteBufferValue mdb;

        while (blocks != null)
        {
            if ((mdb = blocks as ByteBufferValue) != null)
            {
                this.stream.Position = pos;
                // Memory blocks are written in chunks of at most 4096 bytes, with the last chunk
                // taking the remainder. For example, 10000 bytes go out as 4096, 4096 and 1808.
                for (var i = 0; i < mdb.Extent(); i += 4096)
                {
                    this.stream.Write(mdb.GetBytes(), i, (int)Math.Min(4096, mdb.Extent() - i));
                }
            }

            pos += blocks.Extent();
            blocks = blocks.Next;
        }

        // Eliminar si se hubiera disminuido el tamaño
        this.stream.SetLength(this.dataSize);

        // The saved stream now holds the content, so the blocks restart as one range over it and
        // IsDirty reports false.
        this.InitBlocks();
    }

    /// <summary>
    /// Indica si se pueden sobrescribir bytes.
    /// </summary>
    public bool SupportsWriteByte()
    {
        return !this.isReadOnly;
    }

    /// <summary>
    /// Indica si se pueden insertar bytes.
    /// </summary>
    public bool SupportsInsertBytes()
    {
        return !this.isReadOnly;
    }

    /// <summary>
    /// Indica si se pueden eliminar bytes.
    /// </summary>
    public bool SupportsDeleteBytes()
    {
        return !this.isReadOnly;
    }

    /// <summary>
    /// Libera los recursos, flujo subyacente y bloques de datos
    /// </summary>
    ~PieceTableStream()
    {
        this.Dispose();
    }

    /// <summary>
    /// Libera los recursos, flujo subyacente y bloques de datos
    /// </summary>
    public void Dispose()
    {
        if (this.stream != null)
        {
            this.stream.Close();
            // Clearing the field makes a second Dispose call skip closing.
            this.stream = null;
        }

        this.fileName = null;
        this.dataBlock = null;
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Indica si el búfer está en modo de sólo lectura.
    /// </summary>
    public bool IsReadOnly()
    {
        return this.isReadOnly;
    }

    /// <summary>
    /// Desencadena el evento <see cref="LengthChanged"/>.
    /// </summary>
    /// <param name="e">Argumentos de evento.</param>
    private void OnLengthChanged(EventArgs e)
    {
        // Handlers run synchronously on the thread that made the edit.
        if (this.lengthChanged != null)
            this.lengthChanged(this, e);
    }

    /// <summary>
    /// Desencadena el evento <see cref="Changed"/>.
    /// </summary>
    /// <param name="e">Argumentos de evento.</param>
    private void OnChanged(EventArgs e)
    {
        if (this.changed != null)
            this.changed(this, e);
    }

    /// <summary>
    /// Obtiene el bloque de datos en la posición indicada.
    /// </summary>
    /// <param name="pos">Posición contando con éste archivo en cola.</param>
    /// <param name="baseOffset">Desplazamiento base.</param>
    /// <returns>El bloque de datos en la posición <paramref name="pos"/>.</returns>
    private Node BlockAt(long pos, out long baseOffset)
    {
        // pos may equal dataSize, the append position. The last block is then returned, because
        // the loop also stops at the block with no follower.
        if (pos < 0L || pos > this.dataSize)
        {
            throw new ArgumentOutOfRangeException("La posición indicada se halla fuera del rango del tamaño del búfer.");
        }

        baseOffset = 0L;
        var block = this.dataBlock.First();

        while (block != null)
        {
            // Dada la posición que estamos buscando, entonces:
            if ((baseOffset <= pos && baseOffset + block.Extent() > pos) || block.Next == null)
            {
                return block;
            }

            baseOffset += block.Extent();
            block = block.Next;
        }

        // Reached only when the list has no blocks.
        return null;
    }

    /// <summary>
    /// Devuelve el primer bloque de archivo encontrado desde el bloque indicado.
    /// </summary>
    /// <param name="block">Bloque inicial.</param>
    /// <param name="curOffset">Desplazamiento actual.</param>
    /// <param name="skipOffset">Desplazamiento al comienzo del bloque de archivo encontrado.</param>
    /// <returns>El próximo bloque de archivo encontrado.</returns>
    private OffsetRange BlockAt(Node block, long curOffset, out long skipOffset)
    {
        // curOffset is the logical start of block. skipOffset ends as the logical start of the
        // returned file range, after adding the extents of the memory blocks skipped on the way.
        skipOffset = curOffset + block.Extent();
        block = block.Next;

        while (block != null)
        {
            if (block is OffsetRange)
            {
                return (OffsetRange)block;
            }

            skipOffset += block.Extent();
            block = block.Next;
        }

        return null;
    }

    /// <summary>
    /// Lee un byte en la posición especificada
    /// </summary>
    /// <param name="offset">Posición en el flujo</param>
    /// <returns>El byte leído</returns>
    private byte ReadByteFromStream(long offset)
    {
        // The seek is skipped when the stream already sits at offset, so sequential reads avoid
        // repositioning.
        if (this.stream.Position != offset)
            this.stream.Position = offset;

        return (byte)this.stream.ReadByte();
    }

    /// <summary>
    /// Mueve un bloque virtual al desplazamiento indicado.
    /// </summary>
    /// <param name="block">Bloque a desplazar.</param>
    /// <param name="destOffset">Desplazamiento destino.</param>
    private void MoveVirtualDataBlock(OffsetRange block, long destOffset)
    {
        long nextOffset;
        // nextOffset is where the following file range belongs in the saved layout.
        var nextBlock = this.BlockAt(block, destOffset, out nextOffset);

        // Si el siguiente bloque virtual quedaría pisado, moverlo primero
        if (nextBlock != null && destOffset + block.Extent() > nextBlock.GetOffset())
        {
            // The recursion moves the whole chain of overlapping ranges, starting with the last
            // one, before this range is copied.
            MoveVirtualDataBlock(nextBlock, nextOffset);
        }

        byte[] data;

        // When moving towards the start, copying front to back never overwrites source bytes not
        // yet read, even if source and destination overlap. When moving towards the end, the copy
        // runs back to front for the same reason.
        if (block.GetOffset() > destOffset)
        {
            // Copiar desde el principio del bloque
            data = new byte[4096];
            long copyOffset = 0;

            while (copyOffset < block.Extent())
            {
                var srcOffset = block.GetOffset() + copyOffset;
                var len = (int)Math.Min(data.Length, block.Extent() - copyOffset);

                this.stream.Position = srcOffset;
                this.stream.Read(data, 0, len);

                var destCopyOffset = destOffset + copyOffset;
                this.stream.Position = destCopyOffset;
                this.stream.Write(data, 0, len);

                copyOffset += data.Length;
            }
        }
        else
        {
            // Copiar desde el final del bloque
            data = new byte[4096];
            long copyOffset = 0;

            while (copyOffset < block.Extent())
            {
                var len = (int)Math.Min(data.Length, block.Extent() - copyOffset);

                // Chunks are taken from the end. With extent 5000, the first chunk covers bytes
                // 904 to 4999 and the second covers 0 to 903.
                var srcOffset = block.GetOffset() + block.Extent() - copyOffset - len;
                this.stream.Position = srcOffset;
                this.stream.Read(data, 0, len);

                var destCopyOffset = destOffset + block.Extent() - copyOffset - len;

                this.stream.Position = destCopyOffset;
                this.stream.Write(data, 0, len);

                copyOffset += data.Length;
            }
        }

        // Actualizar desplazamiento
        block.SetOffset(destOffset);
    }

    /// <summary>
    /// Inicia con los bloques base de entrada como de archivo.
    /// </summary>
    private void InitBlocks()
    {
        this.dataBlock = new NodeList();
        this.dataBlock.AddFirst(new OffsetRange(0, this.stream.Length));

        this.dataSize = this.stream.Length;
    }
}
