// Stand-in: the bridge between the outside-library stand-ins and the phone's user. What a phone
// asks its user for (a dialog's answer, a permission, a fingerprint touch, a camera shot or a
// picked file) waits here as a question until the person (through the Device) or a test answers
// it; what the phone only shows (a toast, the loader, an intent to another app) is written down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    public class Question
    {
        public string Kind { get; set; }
        public string Text { get; set; }
        public IList<string> Options { get; set; } = new List<string>();
        internal TaskCompletionSource<string> Answered { get; } = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public static class Phone
    {
        static readonly object gate = new object();
        static readonly List<Question> questions = new List<Question>();
        static string dataFolder;

        /// <summary>The phone's data folder (settings file, app files, cache).</summary>
        public static string DataFolder
        {
            get => dataFolder ??= Path.Combine(Path.GetTempPath(), "dorlavan-phone");
            set { dataFolder = value; Directory.CreateDirectory(value); }
        }

        /// <summary>Runs an action on the UI thread; the Device sets its own, by default it runs inline.</summary>
        public static Action<Action> MainThread { get; set; } = action => action();

        /// <summary>Raised when a question, a shown item or the loader changes.</summary>
        public static event Action Changed;

        public static bool Loading { get; private set; }

        static int requests;

        /// <summary>Requests to the server under way; the phone is not idle while one runs.</summary>
        public static int Requests => Volatile.Read(ref requests);

        public static void RequestStarted() => Interlocked.Increment(ref requests);

        /// <summary>Counts as a change, so the answer's handling is waited for too.</summary>
        public static void RequestEnded()
        {
            Interlocked.Decrement(ref requests);
            Changed?.Invoke();
        }

        /// <summary>Toasts, clipboard text and intents to other apps, in the order they were shown.</summary>
        public static List<string> Shown { get; } = new List<string>();

        public static Question Pending { get { lock (gate) return questions.FirstOrDefault(); } }

        public static Task<string> Ask(string kind, string text, params string[] options)
        {
            var question = new Question { Kind = kind, Text = text, Options = options.Where(o => o != null).ToList() };
            lock (gate) questions.Add(question);
            Changed?.Invoke();
            return question.Answered.Task;
        }

        /// <summary>Answers the oldest open question; an option may be named by its number, from 1.</summary>
        public static void Answer(string text)
        {
            Question question;
            lock (gate)
            {
                question = questions.FirstOrDefault() ?? throw new InvalidOperationException("No question is open.");
                questions.RemoveAt(0);
            }
            if (int.TryParse(text, out var number) && number >= 1 && number <= question.Options.Count && !question.Options.Contains(text))
            {
                text = question.Options[number - 1];
            }
            question.Answered.TrySetResult(text);
            Changed?.Invoke();
        }

        /// <summary>Asks for a file, named by its path; the answer "cancel" means none.</summary>
        public static async Task<string> AskFile(string text)
        {
            var answer = await Ask("file", text, "cancel");
            return answer == "cancel" ? null : Path.GetFullPath(answer);
        }

        public static void Show(string what)
        {
            lock (gate) Shown.Add(what);
            Changed?.Invoke();
        }

        public static void SetLoading(bool loading)
        {
            Loading = loading;
            Changed?.Invoke();
        }

        /// <summary>Forgets open questions, shown items and permission answers, for a new start of the phone.</summary>
        public static void Reset()
        {
            lock (gate)
            {
                questions.Clear();
                Shown.Clear();
            }
            Plugin.Permissions.BasePermission.Forget();
            Loading = false;
        }
    }
}
