/*
 * Runs each bot program as a child process inside a pseudo-terminal made by script. The updates
 * for the stub client are written one per line to a temp file that TELEGRAM_UPDATES names. Run
 * waits until the collected console output contains an expected piece, then sends Enter, requires
 * the process to exit and returns every output line joined by newlines. The tests then check the
 * lines the stub prints for each Bot API call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    public class BotTests
    {
        /// <summary>
        /// This update has no text, so the stub gives its message type Unknown; the sender name Bob
        /// must therefore never show up in the output.
        /// </summary>
        private const string Sticker = "{\"message\":{\"chat\":{\"id\":5},\"from\":{\"first_name\":\"Bob\"},\"sticker\":{}}}";

        /// <summary>
        /// The text goes into the JSON unescaped, so it must not hold quotes or backslashes.
        /// </summary>
        private static string Message(string text)
        {
            return "{\"message\":{\"chat\":{\"id\":5},\"from\":{\"first_name\":\"Ann\",\"last_name\":\"Lee\"},\"text\":\"" + text + "\"}}";
        }

        // Runs the program in a terminal with the updates in its file; once it prints expected, presses Enter.
        private static string Run(string program, string expected, params string[] updates)
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, updates);
            // With -q, script prints no start and end notices; -f flushes after each write so
            // lines arrive while the test polls; -c gives the command, and /dev/null throws away
            // the typescript file.
            var start = new ProcessStartInfo("script", "-qfc \"dotnet " + program + ".dll\" /dev/null");
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.Environment["TELEGRAM_UPDATES"] = file;
            var output = new ConcurrentQueue<string>();
            using (Process process = Process.Start(start))
            {
                process.OutputDataReceived += (sender, e) => output.Enqueue(e.Data);
                process.BeginOutputReadLine();
                // This polls every 100 ms for at most 300 rounds, about 30 seconds, and then fails
                // with the output so far as the message.
                for (int wait = 0; !string.Join("\n", output).Contains(expected); wait++)
                {
                    Assert.True(wait < 300, string.Join("\n", output));
                    Thread.Sleep(100);
                }
                process.StandardInput.Write("\r");
                // The program gets 10 seconds to exit after the key.
                Assert.True(process.WaitForExit(10000), program + " did not stop");
            }
            File.Delete(file);
            return string.Join("\n", output);
        }

        [Theory]
        [InlineData("Awesome", "Press any key to exit")]
        [InlineData("Bot1", "StandInBot")]
        public void StartsAndStopsOnAKey(string program, string expected)
        {
            Run(program, expected);
        }

        [Theory]
        [InlineData("Awesome")]
        [InlineData("Bot1")]
        public void GreetsOnStart(string program)
        {
            Run(program, "sendMessage 5: Доброе утро, мальчишки)", Message("/start"));
        }

        [Theory]
        [InlineData("Awesome")]
        [InlineData("Bot1")]
        public void LogsTextMessagesAndIgnoresOthers(string program)
        {
            string output = Run(program, "sendMessage", Sticker, Message("/start"));
            Assert.Contains("Ann Lee высрал /start", output);
            Assert.DoesNotContain("Bob", output);
        }

        [Fact]
        public void AwesomeSendsAMemeUrlNotAmongTheChatsLastTwenty()
        {
            // There are forty /meme updates, then a /start whose greeting gives a sendMessage line
            // for the wait.
            string output = Run("Awesome", "sendMessage", Enumerable.Repeat(Message("/meme"), 40).Append(Message("/start")).ToArray());
            var sent = Regex.Matches(output, @"sendPhoto 5: https://\S+/(\d+)\.jpg").Select(m => int.Parse(m.Groups[1].Value)).ToList();
            Assert.Equal(40, sent.Count);
            // The number in each photo URL must equal the number in the "номер" text, in the same
            // order.
            Assert.Equal(sent, Regex.Matches(output, @"номер (\d+)").Select(m => int.Parse(m.Groups[1].Value)));
            for (int i = 0; i < sent.Count; i++)
            {
                Assert.InRange(sent[i], 0, 49);
                // This checks the up to 20 earlier picks: for i = 25 it is sent[5..24], and for i
                // = 3 it is sent[0..2].
                Assert.DoesNotContain(sent[i], sent.GetRange(Math.Max(0, i - 20), Math.Min(i, 20)));
            }
        }

        [Fact]
        public void Bot1UploadsAMemeFile()
        {
            // Group 1 is the file name, group 2 its number and group 3 the byte count the stub
            // printed.
            Match sent = Regex.Match(Run("Bot1", "sendPhoto", Message("/meme")), @"sendPhoto 5: ((\d+)\.jpg) \((\d+) bytes\)");
            Assert.InRange(int.Parse(sent.Groups[2].Value), 0, 28);
            // The upload must hold the whole file of that name as seen from the test's working
            // directory.
            Assert.Equal(new FileInfo(sent.Groups[1].Value).Length, long.Parse(sent.Groups[3].Value));
        }

        [Fact]
        public void Bot1AnswersAButtonPress()
        {
            // The stub must answer the query with the same id, 7.
            Run("Bot1", "answerCallbackQuery 7", "{\"callback_query\":{\"id\":\"7\",\"data\":\"more\"}}");
        }
    }
}
