/*
 * Copies values between one subkey under HKEY_LOCAL_MACHINE, in the 64-bit registry view, and
 * public string fields. The constructor opens the base key and stores the subkey path.
 * LoadWinRegistry then reads fifteen named values into fields, and SaveWinRegistry writes ten
 * fields back, so CNES_CODE, DEVICE_ID, PATH, ADDRESS_CITY and ADDRESS_STATE are read but never
 * written. In either method a missing subkey only prints a message. Any other failure is wrapped
 * in an exception tagged LoadWinRegistry_Error or SaveWinRegistry_Error and rethrown, with the
 * original as InnerException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace NORBEZA
{
    public class WinRegistryHelper
    {
        static readonly IList<ulong> list = new List<ulong>();
        public RegistryKey BaseKey;
        public string KeyPath;
        public RegistryKey BaseKeyWindows;
        public string KeyWindowsPath;
        public IList<bool> HaveAdminPermissions = new List<bool>();
        public bool HaveInternetConnection;
        public bool HaveDomainNameResolution;
        public bool IsUpToDate;
        public bool CanReachNIC;
        public IList<bool> CanReachPorts = new List<bool>();
        public String CNESCode;
        public String Email;
        /// <summary>
        /// Held as text: Load converts whatever type is stored with ToString, and Save writes the
        /// text back as a string value.
        /// </summary>
        public String StartTime;
        public String UpdateScheduler;
        public String Registred;
        public String Address;
        public String AddressCity;
        public String AddressState;
        public String PhoneNumber;
        public String DeviceID;
        public String Path;
        public String Version;
        public String ProductId;
        public String MeasurementsResultUIURL;
        public String MeasurementsResultUIURLExpirationTime;
        public String ShortDescription;
        public String Description;
        public String Annotations;
        public String AgentID;
        public String AgentToken;
        /// <summary>
        /// Conscrutor da classe.
        /// </summary>
        public WinRegistryHelper(String RegKeyPath)
        {
            // Registry64 reads the 64-bit view on 64-bit Windows even from a 32-bit process, so
            // the key is not redirected to Wow6432Node. KeyPath is relative to HKEY_LOCAL_MACHINE.
            this.BaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            this.KeyPath = RegKeyPath;
        }
        /// <summary>
        /// Methodo que carrega os dados do registro do Windows para o objeto.
        /// </summary>
        public void LoadWinRegistry()
        {
            // Absent values leave their fields unchanged, so calling Load again does not clear
            // values that were deleted from the registry.
            try
            {
                //Encontra a chave.
                RegistryKey RegPathKey = this.BaseKey.OpenSubKey(KeyPath, false);
                // OpenSubKey returns null for a missing subkey, which is reported on the console
                // instead of throwing.
                if (RegPathKey != null)
                {
                    // AGENT_ID and AGENT_TOKEN are cast to string, so they must be stored as
                    // string values; a numeric value makes the cast throw, which surfaces as
                    // LoadWinRegistry_Error. An empty string is skipped, keeping the field's
                    // previous value.
                    if ((RegPathKey.GetValue("AGENT_ID") != null) && (((string)RegPathKey.GetValue("AGENT_ID")) != ""))
                    {
                        AgentID = RegPathKey.GetValue("AGENT_ID").ToString();
                    }

                    if ((RegPathKey.GetValue("AGENT_TOKEN") != null) && (((string)RegPathKey.GetValue("AGENT_TOKEN")) != ""))
                    {
                        AgentToken = RegPathKey.GetValue("AGENT_TOKEN").ToString();
                    }

                    // The remaining values accept any stored type and are turned into text with
                    // ToString; an empty string is copied as is.
                    if (RegPathKey.GetValue("CNES_CODE") != null)
                    {
                        CNESCode = RegPathKey.GetValue("CNES_CODE").ToString();
                    }

                    if (RegPathKey.GetValue("DEVICE_ID") != null)
                    {
                        DeviceID = RegPathKey.GetValue("DEVICE_ID").ToString();
                    }

                    if (RegPathKey.GetValue("PATH") != null)
                    {
                        Path = RegPathKey.GetValue("PATH").ToString();
                    }

                    if (RegPathKey.GetValue("ADDRESS_CITY") != null)
                    {
                        AddressCity = RegPathKey.GetValue("ADDRESS_CITY").ToString();
                    }

                    if (RegPathKey.GetValue("ADDRESS_STATE") != null)
                    {
                        AddressState = RegPathKey.GetValue("ADDRESS_STATE").ToString();
                    }

                    if (RegPathKey.GetValue("START_TIME") != null)
                    {
                        StartTime = RegPathKey.GetValue("START_TIME").ToString();
                    }

                    if (RegPathKey.GetValue("UPDATE_SCHEDULER") != null)
                    {
                        UpdateScheduler = RegPathKey.GetValue("UPDATE_SCHEDULER").ToString();
                    }

                    if (RegPathKey.GetValue("REGISTRED") != null)
                    {
                        Registred = RegPathKey.GetValue("REGISTRED").ToString();
                    }

                    if (RegPathKey.GetValue("MEASUREMENTS_RESULT_UI_URL") != null)
                    {
                        MeasurementsResultUIURL = RegPathKey.GetValue("MEASUREMENTS_RESULT_UI_URL").ToString();
                    }

                    if (RegPathKey.GetValue("MEASUREMENTS_RESULT_UI_URL_EXPIRATION_TIME") != null)
                    {
                        MeasurementsResultUIURLExpirationTime = RegPathKey.GetValue("MEASUREMENTS_RESULT_UI_URL_EXPIRATION_TIME").ToString();
                    }

                    if (RegPathKey.GetValue("SHORT_DESCRIPTION") != null)
                    {
                        ShortDescription = RegPathKey.GetValue("SHORT_DESCRIPTION").ToString();
                    }

                    if (RegPathKey.GetValue("DESCRIPTION") != null)
                    {
                        Description = RegPathKey.GetValue("DESCRIPTION").ToString();
                    }

                    if (RegPathKey.GetValue("ANNOTATIONS") != null)
                    {
                        Annotations = RegPathKey.GetValue("ANNOTATIONS").ToString();
                    }

                    RegPathKey.Close();
                }
                else
                {
                    Console.WriteLine("Não encontrado");
                }
            }
            catch (Exception ex)
            {
                // Prints a short marker, then rethrows with the original exception as
                // InnerException.
                Console.WriteLine("Erro A");
                throw new System.Exception("LoadWinRegistry_Error", ex);
            }
        }
        /// <summary>
        /// Methodo que faz a atualiza, insere no novo, ou faz a combinação entre os dois.
        /// </summary>
        public void SaveWinRegistry()
        {
            // Opening an HKLM subkey for writing generally needs administrator rights; a denied
            // open throws and is rethrown as SaveWinRegistry_Error.
            try
            {
                RegistryKey RegPathKey = this.BaseKey.OpenSubKey(this.KeyPath, true);
                if (RegPathKey != null)
                {
                    // Null fields are skipped, so the existing registry value stays as it is and
                    // nothing is deleted. The first five fields print a notice when null; the last
                    // five are skipped silently.
                    if (this.AgentID != null)
                    {
                        // SetValue with a string writes a REG_SZ value, whatever type the value
                        // had before.
                        RegPathKey.SetValue("AGENT_ID", this.AgentID);
                    }
                    else
                    {
                        Console.WriteLine("AgentID não informado");
                    }

                    if (this.AgentToken != null)
                    {
                        RegPathKey.SetValue("AGENT_TOKEN", this.AgentToken);
                    }
                    else
                    {
                        Console.WriteLine("AgentToken não informado");
                    }

                    if (this.StartTime != null)
                    {
                        RegPathKey.SetValue("START_TIME", this.StartTime);
                    }
                    else
                    {
                        Console.WriteLine("StartTime não informado");
                    }

                    if (this.UpdateScheduler != null)
                    {
                        RegPathKey.SetValue("UPDATE_SCHEDULER", this.UpdateScheduler);
                    }
                    else
                    {
                        Console.WriteLine("UpdateScheduler não informado");
                    }

                    if (this.Registred != null)
                    {
                        RegPathKey.SetValue("REGISTRED", this.Registred);
                    }
                    else
                    {
                        Console.WriteLine("Registered não informado");
                    }

                    if (this.MeasurementsResultUIURL != null)
                    {
                        RegPathKey.SetValue("MEASUREMENTS_RESULT_UI_URL", this.MeasurementsResultUIURL);
                    }

                    if (this.MeasurementsResultUIURLExpirationTime != null)
                    {
                        RegPathKey.SetValue("MEASUREMENTS_RESULT_UI_URL_EXPIRATION_TIME", this.MeasurementsResultUIURLExpirationTime);
                    }

                    if (this.ShortDescription != null)
                    {
                        RegPathKey.SetValue("SHORT_DESCRIPTION", this.ShortDescription);
                    }

                    if (this.Description != null)
                    {
                        RegPathKey.SetValue("DESCRIPTION", this.Description);
                    }

                    if (this.Annotations != null)
                    {
                        RegPathKey.SetValue("ANNOTATIONS", this.Annotations);
                    }

                    RegPathKey.Close();
                }
                else
                {
                    Console.WriteLine("Não encontrado");
                }
            }
            catch (Exception ex)
            {
                // Prints the message before wrapping, so the cause appears on the console even if
                // the caller discards the exception.
                Console.WriteLine("[Erro] Erro: Não foi possível salvar os dados no registro do Windows.");
                Console.WriteLine(ex.Message);
                throw new System.Exception("SaveWinRegistry_Error", ex);
            }
        }
    }
}
