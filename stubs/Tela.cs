// Stand-in: the phone's screen. Every stand-in writes here what the app shows (toasts, dialogs,
// alerts, pages, orientation); the Launcher prints it and the tests read it.
using System;
using System.Collections.Concurrent;

namespace Stubs
{
    public static class Tela
    {
        public static readonly ConcurrentQueue<string> Linhas = new ConcurrentQueue<string>();

        public static void Mostra(string linha)
        {
            Linhas.Enqueue(linha);
            Console.WriteLine(linha);
        }
    }
}
