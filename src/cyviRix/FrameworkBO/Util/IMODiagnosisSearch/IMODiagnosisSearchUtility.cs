/*
 * Looks up diagnosis terms from a remote problem-terms REST endpoint and maps each term's primary
 * diagnosis to a DxDto. The constructor fixes the auth headers and base URL from the client
 * runtime context on one HttpClient, which every lookup shares. Each lookup builds a URL, blocks
 * on the async call with .Result, deserializes the JSON body, and maps the primary diagnosis the
 * same way: ICD-10, ICD-9 and description, then HCC values and the lexical code when present. A
 * non-success status yields an empty list, or null for the single-term lookup.
 */
using AppService.Core.Models.IMO.ImoProblem.Results;
using cyviRix.Framework.Context;
using cyviRix.Prm.BusinessObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;


namespace cyviRix.FrameworkBO.Util.IMODiagnosisSearch
{
    public class IMODiagnosisSearchUtility
    {
        System.Net.Http.HttpClient client;
        string mobileUrl = "";

        public IMODiagnosisSearchUtility(IClientRuntimeContext crc)
        {
            client = new HttpClient();
            // With a null context no headers are added and mobileUrl stays empty, so request URLs
            // start with "/api/v1".
            if (crc != null)
            {
                client.DefaultRequestHeaders.Add("Auth-Token", crc.MobileToken.ToString());
                client.DefaultRequestHeaders.Add("ApiKey", crc.MobileAPIKey);
                mobileUrl = crc.MobileUrl;
            }
        }

        public List<DxDto> FindDiagnosisByCodeDescription(string description)
        {
            List<DxDto> list = new List<DxDto>();
            // The description is used as the searchquery value as given.
            string url = string.Format("{0}/api/v1//imo-problem/terms?searchquery={1}", mobileUrl, description);

            HttpResponseMessage response = client.GetAsync(url).Result;
            if (response.IsSuccessStatusCode)
            {
                var responseContent = response.Content;
                string stringContent = responseContent.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<ImoSearchResultDto>(stringContent);
                // A response with no Results gives an empty list.
                if (result.Results != null)
                {
                    var terms = result.Results.ToList();
                    foreach (ImoTermDto term in terms)
                    {
                        ImoTermDto.ImoDiagnosisDto primaryDiag = term.PrimaryDiagnosis;
                        IEnumerable<ImoTermDto.ImoDiagnosisDto> secondaryDiagnosis = term.SecondaryDiagnoses;
                        DxDto dx = new DxDto
                        {
                            Code10 = primaryDiag.Icd10Code,
                            Code9 = primaryDiag.Icd9Code,
                            CodeDescription = primaryDiag.Description,
                        };
                        // HCC values are set only when the RAF list has entries, and only the
                        // first RAF is used.
                        if (primaryDiag.Icd10Rafs != null && primaryDiag.Icd10Rafs.Any())
                        {
                            dx.HccCommunityFactorsNull = Convert.ToDecimal(primaryDiag.Icd10Rafs.First());
                            dx.HccModelCatNull = Convert.ToInt32(primaryDiag.Icd10HccModelCat);
                        }

                        long result2 = 0;
                        // LexCode is parsed through its string form, so a value that is not a
                        // whole number leaves LexicalCodeNull unset instead of failing.
                        if (long.TryParse(primaryDiag.LexCode.ToString(), out result2))
                        {
                            dx.LexicalCodeNull = result2;
                        }

                        list.Add(dx);
                    }
                }
            }

            return list;
        }

        public List<DxDto> FindDiagnosisByCode(string code9, string code10)
        {
            List<DxDto> list = new List<DxDto>();

            // Can't do the terps API exact match using a pipe "|" because that is illegal characters in 
            // an http(s) call.
            // Let's just handle the pipe locally, remove the pipe, and do the ORing of codes in the filter instead.
            string filterExpression = "";
            // Example: code9 "250.00" and code10 "e11.9" give "((ICD10CM_CODE =
            // 'E11.9')&(KNDG_CODE = '250.00'))". With code9 empty the result is "(ICD10CM_CODE =
            // 'E11.9')". In both cases the codes are uppercased inside the filter.
            if (!string.IsNullOrEmpty(code9))
            {
                filterExpression = "((ICD10CM_CODE = '" + code10?.ToUpper() + "')&(KNDG_CODE = '" + code9?.ToUpper() + "'))";
            }
            else
            {
                filterExpression = "(ICD10CM_CODE = '" + code10?.ToUpper() + "')";
            }

            // The filter is escaped, so its '&' reaches the server inside the expression instead of
            // starting a new query parameter.
            string url = string.Format("{0}/api/v1//imo-problem/terms?searchquery={1}&filterexpression={2}", mobileUrl, code10, Uri.EscapeDataString(filterExpression));

            HttpResponseMessage response = client.GetAsync(url).Result;
            if (response.IsSuccessStatusCode)
            {
                var responseContent = response.Content;
                string stringContent = responseContent.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<ImoSearchResultDto>(stringContent);
                if (result.Results != null)
                {
                    var terms = result.Results.ToList();
                    foreach (ImoTermDto term in terms)
                    {
                        ImoTermDto.ImoDiagnosisDto primaryDiag = term.PrimaryDiagnosis;
                        IEnumerable<ImoTermDto.ImoDiagnosisDto> secondaryDiagnosis = term.SecondaryDiagnoses;
                        DxDto dx = new DxDto
                        {
                            Code10 = primaryDiag.Icd10Code,
                            Code9 = primaryDiag.Icd9Code,
                            CodeDescription = primaryDiag.Description,
                        };
                        if (primaryDiag.Icd10Rafs != null && primaryDiag.Icd10Rafs.Any())
                        {
                            dx.HccCommunityFactorsNull = Convert.ToDecimal(primaryDiag.Icd10Rafs.First());
                            dx.HccModelCatNull = Convert.ToInt32(primaryDiag.Icd10HccModelCat);
                        }

                        long result2 = 0;
                        if (long.TryParse(primaryDiag.LexCode.ToString(), out result2))
                        {
                            dx.LexicalCodeNull = result2;
                        }

                        list.Add(dx);
                    }
                }
            }

            return list;
        }

        public DxDto FindDiagnosisByLexicalCode(string lexCode)
        {
            DxDto dxDto = null;
            // The lexical code is placed in the URL path and a single term object is expected
            // back, not a result list.
            string url = string.Format("{0}/api/v1//imo-problem/terms/{1}", mobileUrl, lexCode);

            HttpResponseMessage response = client.GetAsync(url).Result;
            if (response.IsSuccessStatusCode)
            {
                var responseContent = response.Content;
                string stringContent = responseContent.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<ImoTermDto>(stringContent);
                // The mapping returns null when the body holds no term or the term has no primary
                // diagnosis.
                dxDto = ProcessResultToDxDto(result);
            }

            return dxDto;
        }

        /// <summary>
        /// Static mapping with the same rules as the list lookups. It returns null instead of an
        /// empty DxDto when there is nothing to map.
        /// </summary>
        public static DxDto ProcessResultToDxDto(ImoTermDto imoTerm)
        {
            DxDto dx = new DxDto();
            if (imoTerm != null && imoTerm.PrimaryDiagnosis != null)
            {
                ImoTermDto.ImoDiagnosisDto primaryDiag = imoTerm.PrimaryDiagnosis;
                dx = new DxDto
                {
                    Code10 = primaryDiag.Icd10Code,
                    Code9 = primaryDiag.Icd9Code,
                    CodeDescription = primaryDiag.Description,
                };
                if (primaryDiag.Icd10Rafs != null && primaryDiag.Icd10Rafs.Any())
                {
                    dx.HccCommunityFactorsNull = Convert.ToDecimal(primaryDiag.Icd10Rafs.First());
                    dx.HccModelCatNull = Convert.ToInt32(primaryDiag.Icd10HccModelCat);
                }

                long result = 0;
                if (long.TryParse(primaryDiag.LexCode.ToString(), out result))
                {
                    dx.LexicalCodeNull = result;
                }

                return dx;
            }

            return null;
        }
    }
}
