/*
 * Finds installed programs whose registry display name contains a search text, then lists them,
 * starts their uninstallers, or asks before starting each one. Main joins the results of up to
 * three GetRegistryInstalls calls into one pipe-delimited string and splits it. In the split array
 * each even index is a display name and the next odd index is that program's uninstall command.
 * The first argument picks the mode and the second is the search text.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace AppDel
{
    class Program
    {
        static void Main(string[] args)
        {
            // Exactly two arguments are required; any other count prints usage and exits with code
            // 0.
            if (args.Length <2 | args.Length>2)
            {
                Console.WriteLine("Command Line App Uninstaller Version 1.0, Copyright 2020 Jordan Blake");
                Console.WriteLine("USAGE: AppDel [print|remove|confirm] \"Program name\"");
                Environment.Exit(0);
            }

            // The machine and current-user hives are read from the plain Uninstall path; the
            // WOW6432Node path of the machine hive is added only on a 64-bit OS.
            string Installs = GetRegistryInstalls(args[1], RegistryHive.LocalMachine, false);

            Installs = Installs + GetRegistryInstalls(args[1], RegistryHive.CurrentUser, false);

            string Installs64 = "";
            if (System.Environment.Is64BitOperatingSystem)
            {
                Installs64 = GetRegistryInstalls(args[1], RegistryHive.LocalMachine, true);
            }

            
            // Each match ends with "|", so the split yields a trailing empty entry at an even
            // index; one match, "App|cmd|", gives ["App","cmd",""].
            string[] Subs = (Installs + Installs64).Split('|');
            int j;
            int i;
            int k;
            int z;
            string yesno;

            switch (args[0].ToLower())
            {
                case "print":
                    j = 0;
                    foreach (string sub in Subs)
                    {
                        Console.WriteLine();
                        Console.WriteLine(sub);
                        // The separator follows each odd entry, so it closes every name and
                        // command pair.
                        if (j % 2 != 0) { Console.WriteLine("-------------------------------------"); }
                        j++;
                    }
                    break;

                case "remove":
                    i = 0;
                    k = 0;
                    foreach (string sub in Subs)
                    {
                        if (i % 2 != 0)
                        {
                            // "MSIEXEC.EXE /I" is 14 characters, so "MsiExec.exe /I{ABC}" runs as
                            // "/X {ABC} /quiet /norestart", turning the install form into a silent
                            // uninstall.
                            if (sub.ToUpper().StartsWith("MSIEXEC.EXE /I"))
                            {
                                Process.Start("MSIEXEC.EXE", "/X " + sub.Remove(0,14) + " /quiet /norestart");
                            }
                            else if (sub.ToUpper().StartsWith("MSIEXEC.EXE"))
                            { 
                                // Removing the 11 characters of "MSIEXEC.EXE" keeps the rest, so
                                // "MsiExec.exe /X{ABC}" runs with " /X{ABC} /quiet /norestart".
                                Process.Start("MSIEXEC.EXE", sub.Remove(0, 11) + " /quiet /norestart");
                            }
                            else
                            {
                                // Other uninstall strings go to the command shell unchanged, so
                                // their own quoting and arguments are kept.
                                Process.Start("cmd.exe", "/C " + sub);
                            }
                            k++;
                        }
                        i++;
                    }
                    // Each launched command is counted; the program does not wait for any
                    // uninstaller to finish.
                    Console.WriteLine(k.ToString() + " uninstall(s) started.");
                    break;

                case "confirm":
                    yesno = "N";
                    z = 0;
                    k = 0;
                    foreach (string sub in Subs)
                    {
                        // The empty check skips the trailing entry left by the split, so it gets
                        // no prompt.
                        if (z % 2 == 0 && sub != "")
                        {
                            Console.WriteLine("Remove " + sub + "?");
                            // Any answer starting with Y, in either case, approves the next
                            // command; a closed input stream counts as no.
                            yesno = (Console.ReadLine() ?? "").ToUpper();
                        }
                        if (z % 2 != 0)
                        {
                            if (sub.ToUpper().StartsWith("MSIEXEC.EXE /I"))
                            {
                                if (yesno.StartsWith("Y"))
                                {
                                    Process.Start("MSIEXEC.EXE", "/X " + sub.Remove(0, 14) + " /quiet /norestart");
                                    Console.WriteLine("Uninstall started.");
                                    // Resetting the answer keeps an approval from carrying over to
                                    // a later pair whose name is empty and so gets no prompt.
                                    yesno = "N";
                                }
                            }
                            else if (sub.ToUpper().StartsWith("MSIEXEC.EXE"))
                            {
                                if (yesno.StartsWith("Y"))
                                {
                                    Process.Start("MSIEXEC.EXE", sub.Remove(0, 11) + " /quiet /norestart");
                                    Console.WriteLine("Uninstall started.");
                                    yesno = "N";
                                }
                            }
                            else
                            {
                                if (yesno.StartsWith("Y"))
                                {
                                    Process.Start("cmd.exe", "/C " + sub);
                                    Console.WriteLine("Uninstall started.");
                                    yesno = "N";
                                }
                            }
                            k++;
                        }
                        z++;
                    }
                    
                    break;

                default:
                    Console.WriteLine("Command not found.");
                    Console.WriteLine("USAGE: AppDel [print|remove|confirm] \"Program name\"");
                    Environment.Exit(0);
                    break;
            }

        }

        /// <summary>
        /// Returns "name|command|" for each subkey whose DisplayName contains SearchString,
        /// ignoring case, or "" when the Uninstall key can't be opened; CPU64 selects the
        /// WOW6432Node path.
        /// </summary>
        static private string GetRegistryInstalls(string SearchString, RegistryHive BaseHive, bool CPU64)
        {
            // BaseKey keeps the root key for disposal after Hive is reassigned to the Uninstall
            // subkey.
            RegistryKey Hive = RegistryKey.OpenRemoteBaseKey(BaseHive, System.Environment.MachineName);
            using RegistryKey BaseKey = Hive;
            if (CPU64)
            {
                Hive = Hive.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            }
            else
            {
                Hive = Hive.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            if (Hive == null)
            {
                return "";
            }
            using RegistryKey UninstallKey = Hive;

            string[] Programs = Hive.GetSubKeyNames();

            string sReturn = "";
            foreach (string SubKey in Programs)
            {
                try
                {
                    using RegistryKey Program = Hive.OpenSubKey(SubKey);
                    // A subkey lacking DisplayName or UninstallString makes ToString throw on
                    // null, and the empty catch skips it, as it does for subkeys that can't be
                    // opened.
                    if (Program.GetValue("DisplayName").ToString().ToUpper().Contains(SearchString.ToUpper()))
                    {
                        sReturn = sReturn + Program.GetValue("DisplayName").ToString() + "|" + Program.GetValue("UninstallString").ToString() + "|";
                    }
                }
                catch {}          
            }
            return sReturn;
        }
    }
}
