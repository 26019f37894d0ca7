// Stand-in for Android.OS (Mono.Android): the UI thread and other loopers, Bundle, AsyncTask.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper("main");

        readonly BlockingCollection<Action> fila = new BlockingCollection<Action>();
        readonly Thread thread;

        internal Looper(string nome)
        {
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Contexto(this));
                foreach (var acao in fila.GetConsumingEnumerable())
                {
                    // An exception is shown and the loop goes on in this stub; on Android an
                    // uncaught exception on the main thread ends the app.
                    try { acao(); }
                    catch (Exception e) { Stubs.Tela.Mostra("erro: " + e); }
                }
            }) { Name = nome, IsBackground = true };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        // Quantas acoes esperam a vez: o Launcher espera a fila esvaziar.
        public int Pendentes => fila.Count;

        internal bool Post(Action acao)
        {
            try { fila.Add(acao); return true; }
            catch (InvalidOperationException) { return false; }
        }

        internal void Quit() => fila.CompleteAdding();

        class Contexto : SynchronizationContext
        {
            readonly Looper looper;

            public Contexto(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        public bool Post(Action action) => Looper.Post(action);
    }

    public class HandlerThread
    {
        readonly string nome;

        public HandlerThread(string name) { nome = name; }

        public Looper Looper { get; private set; }

        public void Start() => Looper = new Looper(nome);

        public bool QuitSafely()
        {
            Looper.Quit();
            return true;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> valores = new Dictionary<string, string>();

        public void PutString(string key, string value) => valores[key] = value;

        public string GetString(string key) => valores.TryGetValue(key, out var valor) ? valor : null;
    }

    public static class StrictMode
    {
        public sealed class VmPolicy
        {
            public sealed class Builder
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }

        public static void SetVmPolicy(VmPolicy policy) { }
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPostExecute(TResult result) { }

        /// <summary>
        /// Each call starts a new thread-pool task here, with no check against a second Execute,
        /// which Android rejects with an exception.
        /// </summary>
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            Task.Run(() =>
            {
                var resultado = RunInBackground(@params);
                Looper.MainLooper.Post(() => OnPostExecute(resultado));
            });
            return this;
        }
    }
}
