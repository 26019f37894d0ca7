// Stand-in for the Java.* part of Mono.Android (no Android workload here): called members only.
using System.IO;

namespace Android.Runtime
{
    public interface IJavaObject { }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, System.IDisposable
    {
        object array;

        public static Object FromArray<T>(T[] value) => new Object { array = value };

        public T[] ToArray<T>() => (T[])array;

        public void Dispose() { }
    }

    public sealed class Void : Object { }

    public class Integer : Object
    {
        readonly int valor;

        public Integer(int valor) { this.valor = valor; }

        public int IntValue() => valor;
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }

        public void PrintStackTrace() => System.Console.Error.WriteLine(this);
    }
}

namespace Java.IO
{
    public class FileDescriptor
    {
        internal string Caminho;
    }

    public class FileInputStream
    {
        readonly FileDescriptor fd;

        public FileInputStream(FileDescriptor fd) { this.fd = fd; }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(fd.Caminho);

        public void Close() { }
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        public byte[] Dados { get; protected set; }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer { Dados = array };
    }

    public class MappedByteBuffer : ByteBuffer
    {
        internal MappedByteBuffer(byte[] dados) { Dados = dados; }
    }
}

namespace Java.Nio.Channels
{
    public class FileChannel
    {
        readonly string caminho;

        internal FileChannel(string caminho) { this.caminho = caminho; }

        public class MapMode
        {
            public static readonly MapMode ReadOnly = new MapMode();
        }

        /// <summary>
        /// Map copies the region into a new array in this stub, while Java maps the file itself, so
        /// the buffer does not show later writes to the file.
        /// </summary>
        public Java.Nio.MappedByteBuffer Map(MapMode mode, long position, long size)
        {
            using (var arquivo = File.OpenRead(caminho))
            {
                var dados = new byte[size];
                arquivo.Position = position;
                arquivo.ReadExactly(dados);
                return new Java.Nio.MappedByteBuffer(dados);
            }
        }
    }
}
