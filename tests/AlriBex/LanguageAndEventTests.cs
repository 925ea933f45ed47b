/*
 * Tests three AlriBex support pieces directly through their public calls. The first test covers
 * the tab-separated language table, with argument filling and fallback. The second covers the
 * Event type, whose permanent and project handlers run in a fixed order and can be dropped
 * separately. The third covers the Lock, which shuts out other threads and records which thread
 * holds it and from where.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlriBex.Support;
using Xunit;
using Language = global::AlriBex.Language;

namespace Tests.AlriBex
{
    public class LanguageAndEventTests
    {
        [Fact]
        public void LanguageTableFillsArgumentsAndFallsBack()
        {
            // The header row lists the languages after KEY. Entries mark arguments as \1 and \2.
            // The ONLYEN row has no German cell, which the fallback assertion below relies on.
            Language.Init(("KEY\tEnglish\tDeutsch\n" +
                           "CULTUREINFO\tzz\tyy\n" +
                           "HELLO\tHello \\1 and \\2\tHallo \\1\n" +
                           "ONLYEN\tOnly English\n").ToCharArray());

            Assert.Equal(new[] { "English", "Deutsch" }, Language.GetLanguages());
            Language.SetLanguage("Deutsch");
            Assert.Equal("Deutsch", Language.CurrentLanguage);
            // The German HELLO entry uses only \1, so the extra argument B is dropped and the
            // result is "Hallo A".
            Assert.Equal("Hallo A", Language.Entry("HELLO", "A", "B"));
            // ONLYEN has no German text, so the English text is expected instead. A key that is
            // not in the table comes back unchanged as the key itself.
            Assert.Equal("Only English", Language.Entry("ONLYEN"));
            Assert.Equal("NOKEY", Language.Entry("NOKEY"));
            // An unknown language name leaves the current language as it was.
            Language.SetLanguage("Klingon");
            Assert.Equal("Deutsch", Language.CurrentLanguage);
            // EntryInLanguage reads another column and fills both arguments, without changing
            // CurrentLanguage.
            Assert.Equal("Hello A and B", Language.EntryInLanguage("English", "HELLO", "A", "B"));
        }

        [Fact]
        public void EventRunsPermanentBeforeProjectHandlersAndClearProjectDropsProjectOnes()
        {
            var ev = new Event<int>(true);
            string order = "";
            EventHandler<int> perm = (s, e) => order += "p" + e;
            EventHandler<int> proj = (s, e) => order += "j" + e;
            ev.RegisterProject(proj);
            ev.RegisterPermanent(perm);
            // perm is registered twice but still runs once per Invoke, as "p1" shows. Although
            // proj was registered first, the permanent handler runs before it.
            ev.RegisterPermanent(perm);
            ev.Invoke(this, 1);
            Assert.Equal("p1j1", order);

            // ClearProject is called without any reference to ev, yet the next Invoke runs only
            // perm.
            EventHandling.ClearProject();
            ev.Invoke(this, 2);
            Assert.Equal("p1j1p2", order);

            // A single Unregister removes perm even though it was registered twice, so nothing
            // runs and the order string stays the same.
            ev.Unregister(perm);
            ev.Invoke(this, 3);
            Assert.Equal("p1j1p2", order);
            ev.Free();
        }

        [Fact]
        public void LockKeepsOtherThreadsOutAndNamesItsHolder()
        {
            var l = new Lock();
            var entered = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The holder task enters Protect and then blocks on release, so the lock stays held
            // while the main thread inspects it.
            var holder = Task.Run(() => l.Protect(() => { entered.Set(); release.Wait(); }));
            entered.Wait();
            Assert.NotNull(l.LockingThread);
            // LockedFrom is expected to hold call-site text that contains the word Protect.
            Assert.Contains("Protect", l.LockedFrom);

            var waiter = Task.Run(() => l.Protect(() => 42));
            // The waiter must still be blocked after 200 ms, which shows Protect keeps out a
            // second thread. Once the holder is released, the waiter returns 42 through Protect's
            // value-returning form.
            Assert.False(waiter.Wait(200));
            release.Set();
            Assert.Equal(42, waiter.Result);
            holder.Wait();
            // After both tasks have finished, no thread is recorded as the holder.
            Assert.Null(l.LockingThread);
        }
    }
}
