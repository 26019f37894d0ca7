// Os ids dos recursos, como o build do Android os gera a partir de Resources/.
namespace NotaReal.Droid
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int botao = 0x7f080000;
            public const int texture = 0x7f080001;
        }

        public partial class Layout
        {
            public const int uioverlay = 0x7f0b0000;
        }

        public partial class String
        {
            public const int mensagem_orientacao = 0x7f0f0000;
            public const int mensagem_timeout = 0x7f0f0001;
            public const int mensagem_timeout_tutorial = 0x7f0f0002;
        }
    }
}
