/*
 * Turns a request data container into a saved sales or purchase Beleg and reports the outcome in a
 * response DTO. Execute checks the Kennzeichen, the Belegart, the Belegdatum and the A0 account,
 * then initialises a Beleg and copies optional header fields and user fields onto it.
 * AddBelegPositionen then fills in the positions. Execute runs Calculate, Validate and Save as a
 * chain in which each step runs only if the one before it succeeded, and it disposes the Beleg on
 * every path that reaches it. Errors end up as ResultNumber 500 with error text and are not thrown
 * to the caller, except for errors raised while the request DTO is being built.
 */
using System;
using System.Linq;
using Sagede.Core.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.BelegEngine;
using Sagede.OfficeLine.Wawi.Tools;
using VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO;
using VelbeRo.OL.SData.SageCRMBasisBelegService.InternalLogger;
using VelbeRo.OL.SData.Shared.Extensions;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Shared;
using Sagede.Shared.SData.Schema;
using Sagede.OfficeLine.Wawi.BelegBasic;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ServiceController
{
    /// <summary>
    /// Holds the Mandant, the service definition and the resource definitions for one controller
    /// instance; each Execute call builds and disposes its own Beleg.
    /// </summary>
    public class CreateBasisBelegServiceController
    {
        #region Fields
        /// <summary>
        /// Supplies the period manager, the database connection for the account lookup and the
        /// current user name used as the fallback Bearbeiter and in log lines.
        /// </summary>
        private Mandant _mandant;
        private ServiceDefinition _service;
        /// <summary>
        /// Looked up by plural name to find the declared TypeName of each user field before its
        /// value is converted.
        /// </summary>
        private readonly ResourceDefinitionCollection _resourceDefinition;
        #endregion Fields

        /// <summary>
        ///   Creates the controller that creates a Beleg
        /// </summary>
        /// <param name="mandant"> Mandant </param>
        public CreateBasisBelegServiceController(Mandant mandant, ServiceDefinition service, ResourceDefinitionCollection resourceDefinitions)
        {
            // The references are stored as given and are not checked for null here.
            _mandant = mandant;
            _service = service;
            _resourceDefinition = resourceDefinitions;
        }

        /// <summary>
        /// Returns the response DTO. Because it is built from requestDataContainer outside the try
        /// block, a failure while parsing the request is thrown to the caller and does not become a
        /// failure response.
        /// </summary>
        public DataContainer Execute(DataContainer requestDataContainer)
        {
            // Starting values; every path below overwrites ResultText with "Saved" or "Failure".
            var response = new CreateBasisBelegServiceResponseDTO
                         {
                             BelegnummerFormatiert = "",
                             Handle = 0,
                             ResultNumber = 0,
                             ResultText = "Ok"
                         };
            // Declared outside the try block so the catch can dispose a Beleg that was created
            // before an exception.
            Beleg beleg = null;

            var requestBeleg = new CreateBasisBelegServiceRequestDTO(requestDataContainer);
            try
            {
                var isValid = true;
                if(string.IsNullOrWhiteSpace(requestBeleg.Kennzeichen))
                {
                    throw new ArgumentException("Kein Kennzeichen erhalten! Dies ist ein Pflichtfeld.");
                }

                var erfassungsart = Erfassungsart.Unknown;
                // Only the first letter of the Kennzeichen decides the capture mode,
                // case-insensitively: "VAN" or "van" gives sales capture, "E..." gives purchase
                // capture, and any other letter is rejected below.
                if (requestBeleg.Kennzeichen.StartsWith("V", StringComparison.OrdinalIgnoreCase))
                {
                    erfassungsart = Erfassungsart.VerkaufBelegerfassung;
                }
                else if (requestBeleg.Kennzeichen.StartsWith("E", StringComparison.OrdinalIgnoreCase))
                {
                    erfassungsart = Erfassungsart.EinkaufBelegerfassung;
                }
                if (erfassungsart == Erfassungsart.Unknown)
                {
                    throw new ArgumentException("Die Erfassungsart konnte nicht anhand des ersten Buchstaben des Belegkennzeichens ermittelt werden!");
                }
                // The Belegart is resolved for this Mandant, the capture mode and the full
                // Kennzeichen, and it is checked before any Beleg object is created.
                var belegArt = new Belegarten().Belegart(_mandant, erfassungsart, requestBeleg.Kennzeichen);
                // Accepted only if the Belegart is an initial document and has no delivered or
                // returned balance statistic and no stock booking; one such flag is enough to
                // reject the request.
                if(belegArt.GleichgewichtsStatistikGeliefert || belegArt.GleichgewichtsStatistikRetour || belegArt.Lagerbuchung || !belegArt.Initialbeleg)
                {
                    throw new ArgumentException("Die Belegart darf keine Lieferwirkung haben und muss ein Initialbeleg sein!");
                }

                beleg = new Beleg(_mandant, erfassungsart);

                //Initialize-Daten
                //------------
                if (requestBeleg.Belegdatum.Equals(DateTime.MinValue))
                {
                    // A default DateTime (MinValue) counts as "no date sent".
                    throw new MissingMemberException("Kein gültiges Belegdatum erhalten. Das Belegdatum ist ein Pflichtproperty!");
                }
                DateTime belegdatum = requestBeleg.Belegdatum;
                short belegperiode = requestBeleg.Belegjahr;
                // The period year passed to Initialize is derived from the Belegdatum through the
                // Mandant's period calendar.
                PeriodenWert belegperiodeWert = _mandant.PeriodenManager.Perioden.Date2Periode(belegdatum);
                belegperiode = (short)belegperiodeWert.Jahr;
                // validate A0-Konto
                // --------------
                if(string.IsNullOrWhiteSpace(requestBeleg.A0Konto))
                {
                    throw new MissingMemberException("Keinen gültigen Kontokorrent(A0Konto) erhalten!");
                }
                // Looks up Kto in KHKKontokorrent for this Mandant. The requested account is
                // trimmed and single quotes are doubled so that it fits inside the quoted SQL
                // literal. When no row matches, the default empty string comes back and the next
                // check rejects the request.
                string belegkonto = _mandant.MainDevice.GenericConnection.Lookup.GetString("Kto", "KHKKontokorrent", string.Format("Mandant={0} and Kto='{1}'", _mandant.Id, requestBeleg.A0Konto.Trim().Replace("'", "''")), string.Empty);
                if(string.IsNullOrWhiteSpace(belegkonto))
                {
                    throw new ArgumentException("Der angegebene Kontokorrent(A0Konto) existiert nicht!");
                }

                // Initialize and SetKonto run before any request overrides, so each field assigned
                // further down replaces whatever these calls put there.
                beleg.Initialize(requestBeleg.Kennzeichen, belegdatum, belegperiode);
                beleg.SetKonto(belegkonto, false);

                //überschreibe Initialize-Daten falls nötig
                //------
                beleg.Liefertermin = requestBeleg.Liefertermin.HasValue && !requestBeleg.Liefertermin.Equals(DateTime.MinValue) ? requestBeleg.Liefertermin.Value : DateTime.Today;
                // The delivery week is always recalculated from the final Liefertermin using the
                // DIN 1355 calendar week. If no Liefertermin is sent, or only MinValue, the date
                // is today.
                beleg.Lieferwoche = CalendarWeekDIN1355.FromDate(beleg.Liefertermin).ToInt32;
                if (requestBeleg.Lieferwoche.HasValue && requestBeleg.Lieferwoche.Value > 0)
                {
                    var oldLieferwoche = beleg.Lieferwoche;
                    beleg.Lieferwoche = requestBeleg.Lieferwoche.Value;
                    // A requested week that equals the computed one leaves the date as it is; a
                    // different week moves Liefertermin to the Monday of that week.
                    if (oldLieferwoche != beleg.Lieferwoche)
                    {
                        beleg.Liefertermin = CalendarWeekDIN1355.FromInt32(beleg.Lieferwoche).GetDayOfWeek(DayOfWeek.Monday);
                    }
                }
                // A blank Bearbeiter falls back to the name of the logged-in Mandant user.
                beleg.Bearbeiter = string.IsNullOrWhiteSpace(requestBeleg.Bearbeiter) ? _mandant.Benutzer.Name : requestBeleg.Bearbeiter;
                if (!string.IsNullOrWhiteSpace(requestBeleg.Zahlungskondition))
                {
                    beleg.SetZkd(requestBeleg.Zahlungskondition);
                    // Called right after the payment terms change, so SEPA mandate data is
                    // refreshed for the new terms.
                    beleg.RefreshSepaMandat(true, false);
                }
                if (requestBeleg.Valutadatum.HasValue && !requestBeleg.Valutadatum.Equals(DateTime.MinValue))
                {
                    beleg.Valutadatum = requestBeleg.Valutadatum.Value;
                    // The due date of the first payment-term entry is overwritten only when the
                    // Beleg has a non-empty payment-term description.
                    if (beleg.ZKDBezeichnung.Any())
                    {
                        beleg.ZKDs[0].Faelligkeit = beleg.Valutadatum;
                    }
                }
                // The alternative address is replaced only when Land, Plz and Ort are all
                // non-blank. AdressNummer is then set to 0 and every other null part becomes an
                // empty string, so no old value remains from Initialize or SetKonto.
                if (!string.IsNullOrWhiteSpace(requestBeleg.A1Land) && !string.IsNullOrWhiteSpace(requestBeleg.A1Plz) && !string.IsNullOrWhiteSpace(requestBeleg.A1Ort))
                {
                    beleg.A1AdressNummer = 0;
                    beleg.A1Anrede = requestBeleg.A1Anrede ?? string.Empty;
                    beleg.A1Name1 = requestBeleg.A1Name1 ?? string.Empty;
                    beleg.A1Name2 = requestBeleg.A1Name2 ?? string.Empty;
                    beleg.A1Zusatz = requestBeleg.A1Zusatz ?? string.Empty;
                    beleg.A1Strasse = requestBeleg.A1Strasse ?? string.Empty;
                    beleg.A1Land = requestBeleg.A1Land ?? string.Empty;
                    beleg.A1Postleitzahl = requestBeleg.A1Plz ?? string.Empty;
                    beleg.A1Ort = requestBeleg.A1Ort ?? string.Empty;
                }

                if (!string.IsNullOrWhiteSpace(requestBeleg.Referenznummer))
                {
                    beleg.Referenznummer = requestBeleg.Referenznummer;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Referenzzeichen))
                {
                    beleg.Referenzzeichen = requestBeleg.Referenzzeichen;
                }
                // Sales-only fields; in a purchase Beleg they are ignored even when they are sent.
                if (!string.IsNullOrWhiteSpace(requestBeleg.VKVertreter) && beleg.Erfassungsart == Erfassungsart.VerkaufBelegerfassung)
                {
                    beleg.VKVertreter = requestBeleg.VKVertreter;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.VKVerkaufschance) && beleg.Erfassungsart == Erfassungsart.VerkaufBelegerfassung)
                {
                    beleg.VKVerkaufschance = requestBeleg.VKVerkaufschance;
                }
                if (requestBeleg.VKVerkaufschanceID.HasValue && beleg.Erfassungsart == Erfassungsart.VerkaufBelegerfassung)
                {
                    beleg.VKVerkaufschanceID = requestBeleg.VKVerkaufschanceID.Value;
                }
                if (requestBeleg.VKVerkaufschanceInSumme.HasValue && beleg.Erfassungsart == Erfassungsart.VerkaufBelegerfassung)
                {
                    beleg.VKVerkaufschanceInSumme = requestBeleg.VKVerkaufschanceInSumme.Value;
                }
                if (requestBeleg.HatBruttopreise.HasValue)
                {
                    beleg.HatBruttopreise = requestBeleg.HatBruttopreise.Value;
                }
                try
                {
                    // Each of these three reads has its own try block, so a failure is logged as a
                    // warning and creation goes on without that data, and one failing read does
                    // not skip the others.
                    beleg.ReadStandardTexte(true);
                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogWarning(ex + " Vermutlich gibt es keine Standardtexte!");
                }
                try
                {
                    beleg.ReadObligatorischeZuschlaege();
                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogWarning(ex + " Vermutlich gibt es keine Zuschläge!");
                }
                try
                {
                    beleg.ReadObligatorischeStaffelrabatte();
                }
                catch (Exception ex)
                {
                    DevInternalLogger.LogWarning(ex + " Vermutlich gibt es keine Staffelrabatte!");
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Kopftext))
                {
                    // Assigned after ReadStandardTexte, so a header or footer text sent in the
                    // request replaces the standard text.
                    beleg.Kopftext = requestBeleg.Kopftext;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Fusstext))
                {
                    beleg.Fusstext = requestBeleg.Fusstext;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Kostenstelle))
                {
                    beleg.Kostenstelle = requestBeleg.Kostenstelle;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Kostentraeger))
                {
                    beleg.Kostentraeger = requestBeleg.Kostentraeger;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Lieferbedingung))
                {
                    beleg.Lieferbedingung = requestBeleg.Lieferbedingung;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Matchcode))
                {
                    beleg.Matchcode = requestBeleg.Matchcode;
                    // The same value is written to both the Beleg matchcode and the main-process
                    // matchcode.
                    beleg.HauptvorgangsMatchcode = requestBeleg.Matchcode;
                }
                if (requestBeleg.Rabatt1.HasValue)
                {
                    beleg.Rabatt1 = requestBeleg.Rabatt1.Value;
                }
                if (requestBeleg.Rabattbasis1.HasValue)
                {
                    beleg.Rabattbasis1 = requestBeleg.Rabattbasis1.Value;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Rabatttext1))
                {
                    beleg.Rabatttext1 = requestBeleg.Rabatttext1;
                }
                if (requestBeleg.Rabattbetrag1.HasValue)
                {
                    beleg.Rabattbetrag1 = requestBeleg.Rabattbetrag1.Value;
                }
                if (requestBeleg.Rabatt2.HasValue)
                {
                    beleg.Rabatt2 = requestBeleg.Rabatt2.Value;
                }
                if (requestBeleg.Rabattbasis2.HasValue)
                {
                    beleg.Rabattbasis2 = requestBeleg.Rabattbasis2.Value;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Rabatttext2))
                {
                    beleg.Rabatttext2 = requestBeleg.Rabatttext2;
                }
                if (requestBeleg.Rabattbetrag2.HasValue)
                {
                    beleg.Rabattbetrag2 = requestBeleg.Rabattbetrag2.Value;
                }
                if (requestBeleg.Rabatt3.HasValue)
                {
                    beleg.Rabatt3 = requestBeleg.Rabatt3.Value;
                }
                if (requestBeleg.Rabattbasis3.HasValue)
                {
                    beleg.Rabattbasis3 = requestBeleg.Rabattbasis3.Value;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Rabatttext3))
                {
                    beleg.Rabatttext3 = requestBeleg.Rabatttext3;
                }
                if (requestBeleg.Rabattbetrag3.HasValue)
                {
                    beleg.Rabattbetrag3 = requestBeleg.Rabattbetrag3.Value;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Sprache))
                {
                    beleg.Sprache = requestBeleg.Sprache;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.Versand))
                {
                    beleg.Versand = requestBeleg.Versand;
                }
                // Collects whether EU VAT id, EU country or taxation type changed, so that
                // RefreshSteuercode runs once with the final values and not after each single
                // field.
                bool resetSteuercode = false;
                if (!string.IsNullOrWhiteSpace(requestBeleg.EuUstId))
                {
                    beleg.EUUmsatzsteuerId = requestBeleg.EuUstId;
                    resetSteuercode = true;
                }
                if (!string.IsNullOrWhiteSpace(requestBeleg.EULand))
                {
                    beleg.EULand = requestBeleg.EULand;
                    resetSteuercode = true;
                }
                // -1 is treated the same as no value for the taxation type.
                if (requestBeleg.Besteuerungsart.HasValue && requestBeleg.Besteuerungsart.Value != -1)
                {
                    beleg.Besteuerung = requestBeleg.Besteuerungsart.Value;
                    resetSteuercode = true;
                }
                if (resetSteuercode)
                {
                    beleg.RefreshSteuercode(beleg.Besteuerung, beleg.EULand);
                }

                //UserDefinedFields
                if (requestBeleg.CreateVKBelegUserFields != null && requestBeleg.CreateVKBelegUserFields.Any() && beleg.Erfassungsart == Erfassungsart.VerkaufBelegerfassung)
                {
                    // Only the first entry of the user-field list is applied; each of its field
                    // names is written to the UserProperties of the Beleg.
                    CreateVKBelegUserFieldDTO userFields = requestBeleg.CreateVKBelegUserFields[0];
                    foreach (string fieldname in userFields.FieldNames)
                    {
                        try
                        {
                            // The TypeName comes from the resource definition. A field name
                            // missing there makes FirstOrDefault return null, and reading TypeName
                            // then throws; the catch below wraps that exception, or a conversion
                            // error, with the field name and passes it to the outer catch.
                            string fieldType = _resourceDefinition.TryGetByPluralName("CreateVKBelegUserFields").Properties.FirstOrDefault(p => p.Name == fieldname).TypeName;
                            beleg.UserProperties[fieldname].Value = TypeValueHelper.ConvertToOfficeLineValue(fieldType, userFields[fieldname]);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("VKBeleg Userfield '" + fieldname + "'", ex);
                        }
                    }
                }

                // Purchase counterpart of the block above, using the EK resource definition and
                // the EK user-field list.
                if (requestBeleg.CreateEKBelegUserFields != null && requestBeleg.CreateEKBelegUserFields.Any() && beleg.Erfassungsart == Erfassungsart.EinkaufBelegerfassung)
                {
                    CreateEKBelegUserFieldDTO userFields = requestBeleg.CreateEKBelegUserFields[0];
                    foreach (string fieldname in userFields.FieldNames)
                    {
                        try
                        {
                            string fieldType = _resourceDefinition.TryGetByPluralName("CreateEKBelegUserFields").Properties.FirstOrDefault(p => p.Name == fieldname).TypeName;
                            beleg.UserProperties[fieldname].Value = TypeValueHelper.ConvertToOfficeLineValue(fieldType, userFields[fieldname]);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("EKBeleg Userfield '" + fieldname + "'", ex);
                        }
                    }
                }

                //######################################################
                //Positionen
                //######################################################
                AddBelegPositionen(requestBeleg, beleg);
                // Renumber runs after all positions have been added, and Calculate runs after
                // that, so the header totals include every position.
                beleg.Renumber();
                // The steps form a chain: Validate runs only after Calculate succeeded, and Save
                // only after Validate succeeded. The error logs do not stop the chain: if
                // Calculate fails, the Calculate, Validate and Save error messages are all logged,
                // because isValid stays false through all three checks.
                isValid = beleg.Calculate(true);
                if(!isValid)
                {
                    DevInternalLogger.LogError(string.Format("Beleg.Calculate für ({0}) nicht erfolgreich. Benutzer: {1}", beleg.HandleNew, _mandant.Benutzer.Name));
                }

                if (isValid)
                {
                    isValid = beleg.Validate();
                }
                if (!isValid)
                {
                    DevInternalLogger.LogError(string.Format("Beleg.Validate für ({0}) nicht erfolgreich. Benutzer: {1}", beleg.HandleNew, _mandant.Benutzer.Name));
                }
                if (isValid)
                {
                    isValid = beleg.Save(true);
                }
                if (!isValid)
                {
                    DevInternalLogger.LogError(string.Format("Beleg.Save für ({0}) nicht erfolgreich. Benutzer: {1}", beleg.HandleNew, _mandant.Benutzer.Name));
                }

                if (isValid)
                {
                    // The number and Handle are read after Save, once the Beleg has been stored.
                    response.BelegnummerFormatiert = beleg.BelegnummerFormatiert;
                    response.Handle = beleg.Handle;
                    response.ResultNumber = 0;
                    response.ResultText = "Saved";
                    response.ErrorText = string.Empty;
                }
                else
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (ApplicationStateInfoItem error in beleg.Errors)
                    {
                        string description = error.Description;
                        if (description.Contains(':'))
                        {
                            // Positions in an error text are replaced by their article. "Position
                            // 1: Menge fehlt" splits to "Position 1", which gives "1"; if a
                            // position has Positionsnummer "1", the text becomes "Artikel <its
                            // Artikelnummer>: Menge fehlt". Descriptions without a colon, or with
                            // no matching position, stay unchanged.
                            string positionsnummer = description.Split(':')[0].Replace("Position ", ""); //"Position 1:"
                            foreach (var pos in beleg.Positionen)
                            {
                                if (pos.Positionsnummer == positionsnummer)
                                {
                                    description = description.Replace("Position " + positionsnummer, "Artikel " + pos.Artikelnummer);
                                    break;
                                }
                            }
                        }
                        // Each error becomes one line "<Number> <description>" in ErrorText and is
                        // also logged with the user name.
                        sb.AppendFormat("{0} {1}", error.Number, description);
                        sb.AppendLine();

                        DevInternalLogger.LogError("Verkaufsbelegfehler: " + error.Number + " - " + description + ". Benutzer: " + _mandant.Benutzer.Name);
                    }
                    response.ResultNumber = 500;
                    response.ResultText = "Failure";
                    response.ErrorText = sb.ToString();
                    
                }
                if(beleg != null)
                {
                    // Disposed on both the success path and the validation-failure path; the catch
                    // below handles Belegs left over by an exception.
                    beleg.Dispose();
                    beleg = null;
                }
            }
            catch (Exception ex)
            {
                // An exception thrown at any point after the Beleg was created, including
                // user-field errors and errors from AddBelegPositionen, ends up here. The Beleg is
                // disposed, any number or Handle already set is cleared, and the full exception
                // text is returned.
                if (beleg != null)
                {
                    beleg.Dispose();
                    beleg = null;
                }

                response.BelegnummerFormatiert = "";
                response.Handle = 0;
                response.ResultNumber = 500;
                response.ResultText = "Failure";
                response.ErrorText = ex.ToString();
               
            }

            return response;
        }

        /// <summary>
        /// Builds one BelegPosition per accepted request position and adds it to beleg.Positionen
        /// in request order. It does not renumber the positions or calculate the header; Execute
        /// does both after this call. A null position list throws on Count, and Execute's catch
        /// turns that into a failure response.
        /// </summary>
        internal void AddBelegPositionen(CreateBasisBelegServiceRequestDTO requestBeleg, Beleg beleg)
        {
            for (int i = 0; i < requestBeleg.CreateBelegPositionen.Count; i++)
            {
                CreateBelegPositionDTO position = requestBeleg.CreateBelegPositionen[i];
                // Only types 1, 3 and 4 are accepted; every other type is logged as a warning and
                // skipped, so it never reaches the Beleg.
                if (position.Positionstyp != 1 && position.Positionstyp != 3 && position.Positionstyp != 4)
                {
                    DevInternalLogger.LogWarning("Positionstyp wird nicht unterstützt. {0}", position.Positionstyp);
                    continue;
                }
                var bp = new BelegPosition(beleg);
                bp.Initialize((Positionstyp)position.Positionstyp);
                // Types 1 and 4 go through the article path (article, quantity, price, discount,
                // dates, user fields); type 3 only receives the text fields further down.
                if (position.Positionstyp == 1 || position.Positionstyp == 4)
                {
                    DevInternalLogger.LogInformation(string.Format("Erstelle ArtikelPosition mit ArtNr: {0} und AusprID: {1}", position.Artikelnummer, position.AuspraegungsHandle));
                    bp.SetArtikel(position.Artikelnummer, position.AuspraegungsHandle);
                    // A missing quantity becomes 0. The base quantity is refreshed first and then
                    // the quantity, both at the precision the position reports after SetArtikel.
                    bp.Menge = position.Menge ?? 0;
                    bp.RefreshBasismenge(true, bp.MengeBasisNks);
                    bp.RefreshMenge(true, bp.MengeBasisNks);

                    // A manual unit price is used only when the flag is set and a price is
                    // actually sent; the flag without a price keeps whatever price SetArtikel
                    // produced.
                    if (position.IstEinzelpreisManuell)
                    {
                        if (position.Einzelpreis.HasValue)
                        {
                            bp.Einzelpreis = position.Einzelpreis ?? 0; ;
                            bp.IstEinzelpreisManuell = true;
                            bp.Calculate();
                        }
                    }
                    if (position.IstRabattManuell)
                    {
                        bp.Rabatt = position.Rabatt ?? 0;
                        // If no percentage (null or 0) but an amount is sent, the percentage is
                        // derived from the amount and the current total price: RabattBetrag 10 on
                        // Gesamtpreis 200 gives Rabatt (10 / 200) * 100 = 5. The Gesamtpreis > 0
                        // check prevents a division by zero.
                        if ((position.Rabatt == null || position.Rabatt == 0) && position.RabattBetrag != null && bp.Gesamtpreis > 0)
                        {
                            bp.RabattBetrag = position.RabattBetrag ?? 0;
                            bp.Rabatt = (position.RabattBetrag.Value / bp.Gesamtpreis) * 100;
                        }
                        bp.IstEinzelpreisManuell = true;
                        bp.Calculate();
                    }

                    if (!string.IsNullOrWhiteSpace(position.Matchcode))
                    {
                        bp.Matchcode = position.Matchcode;
                    }
                    if (!string.IsNullOrWhiteSpace(position.Kostenstelle))
                    {
                        bp.Kostenstelle = position.Kostenstelle;
                    }
                    if (!string.IsNullOrWhiteSpace(position.Kostentraeger))
                    {
                        bp.Kostentraeger = position.Kostentraeger;
                    }
                    if (!string.IsNullOrWhiteSpace(position.Sachkonto))
                    {
                        bp.Sachkonto = position.Sachkonto;
                    }
                    // A missing or MinValue delivery date makes the position use the header's date
                    // and week.
                    if (position.Liefertermin != null && !position.Liefertermin.Equals(DateTime.MinValue))
                    {
                        bp.Liefertermin = position.Liefertermin.Value;
                        bp.Lieferwoche = CalendarWeekDIN1355.FromDate(bp.Liefertermin).ToInt32;
                    }
                    else
                    {
                        bp.Liefertermin = beleg.Liefertermin;
                        bp.Lieferwoche = beleg.Lieferwoche;
                    }
                    // A requested week greater than 0 that differs from the current one moves the
                    // date to the Monday of that week. Without such a week, the header's week is
                    // used, even when the position sent its own Liefertermin.
                    if (position.Lieferwoche.HasValue && position.Lieferwoche.Value > 0)
                    {
                        var oldLieferwoche = bp.Lieferwoche;
                        bp.Lieferwoche = position.Lieferwoche.Value;
                        if (oldLieferwoche != bp.Lieferwoche)
                        {
                            bp.Liefertermin = CalendarWeekDIN1355.FromInt32(bp.Lieferwoche).GetDayOfWeek(DayOfWeek.Monday);
                        }
                    }
                    else
                    {
                        bp.Lieferwoche = beleg.Lieferwoche;
                    }
                  
                    //UserDefinedFields
                    if (position.CreateVKBelegPositionUserFields != null && position.CreateVKBelegPositionUserFields.Any() && beleg.Erfassungsart == Erfassungsart.VerkaufBelegerfassung)
                    {
                        CreateVKBelegPositionUserFieldDTO userFields = position.CreateVKBelegPositionUserFields[0];
                        foreach (string fieldname in userFields.FieldNames)
                        {
                            try
                            {
                                string fieldType = _resourceDefinition.TryGetByPluralName("CreateVKBelegPositionUserFields").Properties.FirstOrDefault(p => p.Name == fieldname).TypeName;
                                bp.UserProperties[fieldname].Value = TypeValueHelper.ConvertToOfficeLineValue(fieldType, userFields[fieldname]);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("VKBelegPosition Userfield '" + fieldname + "'", ex);
                            }
                        }
                    }

                    if (position.CreateEKBelegPositionUserFields != null && position.CreateEKBelegPositionUserFields.Any() && beleg.Erfassungsart == Erfassungsart.EinkaufBelegerfassung)
                    {
                        CreateEKBelegPositionUserFieldDTO userFields = position.CreateEKBelegPositionUserFields[0];
                        foreach (string fieldname in userFields.FieldNames)
                        {
                            try
                            {
                                string fieldType = _resourceDefinition.TryGetByPluralName("CreateEKBelegPositionUserFields").Properties.FirstOrDefault(p => p.Name == fieldname).TypeName;
                                bp.UserProperties[fieldname].Value = TypeValueHelper.ConvertToOfficeLineValue(fieldType, userFields[fieldname]);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("EKBelegPosition Userfield '" + fieldname + "'", ex);
                            }
                        }
                    }
                }

                //Texte
                if (!string.IsNullOrWhiteSpace(position.Bezeichnung1))
                {
                    // The text fields are set for every accepted type, after SetArtikel, so sent
                    // texts replace whatever that call put in these fields; blank values leave
                    // them as they are.
                    bp.Bezeichnung1 = position.Bezeichnung1;
                }
                if (!string.IsNullOrWhiteSpace(position.Bezeichnung2))
                {
                    bp.Bezeichnung2 = position.Bezeichnung2;
                }
                if (!string.IsNullOrWhiteSpace(position.Langtext))
                {
                    bp.Langtext = position.Langtext;
                }
                if (!string.IsNullOrWhiteSpace(position.Dimensionstext))
                {
                    bp.Dimensionstext = position.Dimensionstext;
                }
                //Positionsberechnung
                bp.Calculate();
                // Each position is calculated before it is added.
                beleg.Positionen.Add(bp);
            }
        }
    }
}
