/*
 * Holds the scraping request and result types together with a process-wide FIFO queue of results.
 * Set enqueues a result and Get dequeues the oldest, or returns null when the queue is empty.
 * InputWrapper's Token, Domain and HashKey properties write straight through to APISender's
 * statics, so filling a wrapper configures every later API call. Input decrypts several secret
 * fields as they are assigned and caps end_date at today, and GetArray lists its values in the
 * column order that Query.Insert_InputData expects.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DSDM.Class
{
    public class DataGroup
    {
        // 중복 실행 방지
        public static bool IsScrapingLoadRun = false;

        /// <summary>
        /// Static queue shared by every caller in the process; order is first in, first out.
        /// </summary>
        private static Queue<ScrapingResult> ResultList = new Queue<ScrapingResult>();


        /// <summary>
        /// Returns null on an empty queue, so callers can loop until null; only a dequeued result
        /// is logged, with its scrap number.
        /// </summary>
        public static ScrapingResult Get()
        {
            ScrapingResult result = null;

            if (ResultList.Count > 0)
            {
                result = ResultList.Dequeue();
                LogWriter.Add("증빙정보 조회 [" + result.input.scrap_no + "]" + Environment.NewLine);
            }

            return result;
        }
        /// <summary>
        /// No check for duplicates: the same result or scrap_no can be queued more than once.
        /// </summary>
        public static void Set(ScrapingResult result)
        {
            ResultList.Enqueue(result);
        }
        public static void Clear()
        {
            ResultList.Clear();
        }

        public static int Count()
        {
            return ResultList.Count;
        }

        /// <summary>
        /// ERP에서 넘어오는 스크래핑 요청 정보
        /// </summary>
        public sealed class InputWrapper
        {
            /// <summary>
            /// Has no storage of its own; reading or writing it goes to APISender.Token, and the
            /// same holds for Domain and HashKey below.
            /// </summary>
            public string Token
            {
                get { return APISender.Token; }
                set { APISender.Token = value; }
            }
            public string Domain
            {
                get { return APISender.Domain; }
                set { APISender.Domain = value; }
            }
            public string HashKey
            {
                get { return APISender.HashKey; }
                set { APISender.HashKey = value; }
            }

            /// <summary>
            /// 실행구분
            ///  - BACK : 백그라운드 실행
            ///  - FORE : 화면(ERP) 실행
            /// </summary>
            public string Gubun { get; set; }


            /// <summary>
            /// Get below dereferences this list, so it must be set before Get is called.
            /// </summary>
            public List<Input> ScrappingList { get; set; }
            public Input Get(string scrap_no)
            {
                // Find returns the first entry with a matching scrap_no, or null when none
                // matches.
                return ScrappingList.Find(delegate (Input _inputData) {
                    if (scrap_no == _inputData.scrap_no) { return true; }
                    return false;
                });
            }
        }

        /// <summary>
        /// ERP에서 넘어오는 스크래핑 요청 정보 상세
        /// </summary>
        public sealed class Input
        {
            /// <summary>
            /// 스크랩핑번호
            /// </summary>
            public string scrap_no { get; set; }
            /// <summary>
            /// 구분자(거래처코드)
            /// </summary>
            public string grouping_id { get; set; }
            /// <summary>
            /// 회사코드
            /// </summary>
            public string company_code { get; set; }
            /// <summary>
            /// FEP 구분
            /// 00 홈텍스
            /// 01 특정 FEP
            /// 02 두레 FEP
            /// 03 위하고FEP
            /// 04 카드사 FEP
            /// </summary>
            public string cb_type { get; set; }
            /// <summary>
            /// 서비스 구분
            /// 01 증빙정보조회
            /// 02 지급명세서 조회
            /// 03 카드사용내역조회
            /// </summary>
            public string service_type { get; set; }
            /// <summary>
            /// 금융기관이나 카드사 코드, 예) 신한카드(003)
            /// </summary>
            public string cb_code { get; set; }
            /// <summary>
            /// 조회구분
            /// 01 자동조회
            /// 02 본인수동조회
            /// 03 세무대리수동조회
            /// </summary>
            public string search_type { get; set; }
            /// <summary>
            /// FEP로그인구분, 예) 홈텍스 인증서, FEP 아이디, 카드사 아이디
            /// </summary>
            public string certification_type { get; set; }
            /// <summary>
            /// 사용자 로그인 아이디
            /// </summary>
            public string login_id { get; set; }
            /// <summary>
            /// 사용자 로그인 패스워드
            /// </summary>
            private string _login_password;
            /// <summary>
            /// The getter returns the decrypted value, so the setter must only receive the
            /// encrypted form; assigning the getter's output back would decrypt it a second time.
            /// </summary>
            public string login_password
            {
                get { return _login_password; }
                set
                {
                    _login_password = AESCihper.Decrypt(value);
                }
            }
            /// <summary>
            /// 인증서 명
            /// </summary>
            public string certification_name { get; set; }
            /// <summary>
            /// 인증서비밀번호
            /// </summary>
            private string _certification_password;
            /// <summary>
            /// Same decrypt-on-assign rule as login_password.
            /// </summary>
            public string certification_password
            {
                get { return _certification_password; }
                set
                {
                    _certification_password = AESCihper.Decrypt(value);
                }
            }
            /// <summary>
            /// USB PIN번호
            /// </summary>
            public string usb_pin_no { get; set; }
            /// <summary>
            /// 업무구분
            /// 매출전자세금계산서, 매입전자세금계산서, 매출계산서, 매입계산서, 신용카드매입, 신용카드매출, 현금영수증매입, 현금영수증매출, 소득공제장려금(근로소득자 제출분), 기부금
            /// </summary>
            public string deal_type { get; set; }
            /// <summary>
            /// 계좌번호(대체), 예) 국민은행
            /// </summary>
            private string _cb_no;
            /// <summary>
            /// Same decrypt-on-assign rule as login_password.
            /// </summary>
            public string cb_no
            {
                get { return _cb_no; }
                set
                {
                    _cb_no = AESCihper.Decrypt(value);
                }
            }
            /// <summary>
            /// 조회시작일
            /// </summary>
            public string start_date { get; set; }
            /// <summary>
            /// 조회종료일
            /// </summary>
            private string _end_date;
            public string end_date
            {
                get { return _end_date; }
                set
                {
                    _end_date = value;
                    // Null or empty values are stored as they are and never compared.
                    if (string.IsNullOrEmpty(_end_date))
                        return;

                    // 조회종료일이 현재일 보다 크면 현재일로 치환
                    string today = DateTime.Now.ToString("yyyyMMdd");
                    // Compares yyyyMMdd strings as integers, whose numeric order matches calendar
                    // order; a value that is not all digits makes int.Parse throw a
                    // FormatException.
                    if (int.Parse(_end_date) > int.Parse(today))
                    {
                        // scrap_no is logged as currently set, so in an object initializer it only
                        // appears if it is assigned before end_date.
                        LogWriter.Add(string.Format("조회종료일 변환 [SCRAP_NO:{0}][원본:{1}][변환:{2}]", scrap_no, _end_date, today));
                        _end_date = today;
                    }
                }
            }
            /// <summary>
            /// 카드사 비밀번호
            /// </summary>
            private string _cb_password;
            /// <summary>
            /// Same decrypt-on-assign rule as login_password.
            /// </summary>
            public string cb_password
            {
                get { return _cb_password; }
                set
                {
                    _cb_password = AESCihper.Decrypt(value);
                }
            }
            /// <summary>
            /// 사업자번호
            /// </summary>
            private string _biz_no;
            /// <summary>
            /// Same decrypt-on-assign rule as login_password.
            /// </summary>
            public string biz_no
            {
                get { return _biz_no; }
                set
                {
                    _biz_no = AESCihper.Decrypt(value);
                }
            }
            /// <summary>
            /// 비고1
            /// 전자(신)세금계산서 (1.신용카드매출 2.매입)
            /// </summary>
            public string flag1 { get; set; }
            /// <summary>
            /// 비고2
            /// </summary>
            public string flag2 { get; set; }
            /// <summary>
            /// 비고3
            /// </summary>
            public string flag3 { get; set; }
            /// <summary>
            /// 비고04
            /// </summary>
            public string category_type { get; set; }

            /// <summary>
            /// Python SEQ_NO
            /// </summary>
            public string request_seq_no { get; set; }

            /// <summary>
            /// The 24 values come in exactly the order of the column list in
            /// Query.Insert_InputData; adding or moving a field means changing both.
            /// </summary>
            public object[] GetArray()
            {
                return new object[] {
                    scrap_no
                    , grouping_id
                    , company_code
                    , cb_type
                    , service_type
                    , cb_code
                    , search_type
                    , certification_type
                    , login_id
                    , login_password
                    , certification_name
                    , certification_password
                    , usb_pin_no
                    , deal_type
                    , cb_no
                    , start_date
                    , end_date
                    , cb_password
                    , biz_no
                    , flag1
                    , flag2
                    , flag3
                    , category_type
                    , request_seq_no
                };
            }

            /// <summary>
            /// Returns true as soon as one of these eight fields is null or empty; for example, a
            /// deal_type of "" makes the request count as incomplete.
            /// </summary>
            public bool IsKeyEmpty()
            {
                string[] empty = new string[] {
                    scrap_no
                    , grouping_id
                    , company_code
                    , cb_type
                    , service_type
                    , cb_code
                    , search_type
                    , deal_type
                };

                foreach (var item in empty)
                {
                    if (string.IsNullOrEmpty(item))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// The encrypted properties are copied through their fields, not their setters, which
            /// would run Decrypt again on the already decrypted text.
            /// </summary>
            public Object Clone()
            {
                // end_date is assigned through its setter, so the copy is capped at the current
                // day again, while scrap_no, assigned first, is already set for its log line.
                return new Input
                {
                    scrap_no = this.scrap_no
                    , grouping_id = this.grouping_id
                    , company_code = this.company_code
                    , cb_type = this.cb_type
                    , service_type = this.service_type
                    , cb_code = this.cb_code
                    , search_type = this.search_type
                    , certification_type = this.certification_type
                    , login_id = this.login_id
                    , _login_password = this._login_password
                    , certification_name = this.certification_name
                    , _certification_password = this._certification_password
                    , usb_pin_no = this.usb_pin_no
                    , deal_type = this.deal_type
                    , _cb_no = this._cb_no
                    , start_date = this.start_date
                    , end_date = this.end_date
                    , _cb_password = this._cb_password
                    , _biz_no = this._biz_no
                    , flag1 = this.flag1
                    , flag2 = this.flag2
                    , flag3 = this.flag3
                    , category_type = this.category_type
                    , request_seq_no = this.request_seq_no
                };
            }
        }

        /// <summary>
        /// Holds only the load keys and counts; the four counts start at 0.
        /// </summary>
        public sealed class LoadResult
        {
            public string scrap_no { get; set; }
            public string grouping_id { get; set; }
            public string company_code { get; set; }

            public int scrap_count;
            public int db_count;
            public int overlap_count;
            public int load_count;
        }

        /// <summary>
        /// 스크래핑 결과(EB) 데이터
        /// </summary>
        public sealed class ScrapingResult
        {
            public string send_message;

            /// <summary>
            /// APISender reads start_date, end_date, company_code, scrap_no and request_seq_no from
            /// here when it reports results.
            /// </summary>
            public Input input;
            public DataTable scrap_data;
            public string error_yn;
            public string error_code;
            public string error_message;
            public int scrap_count;
            public int db_count;
            public int overlap_count;
            public int load_count;


            public string db_name;
            public string schema_name;

            public string status;
            public string collect_date;
            public string use_yn;
            public string biz_type;
            public string request_seq_no;
            public string category_no;
            public string db_server_ip;
            public string db_server_port;

            public Object Clone()
            {
                // Only send_message, the error fields and a deep copy of input are carried over;
                // scrap_data, the counts and all other fields keep their defaults (null or 0), and
                // a null input throws here.
                return new ScrapingResult
                {
                    send_message = this.send_message,
                    input = (Input)this.input.Clone(),
                    error_yn = this.error_yn,
                    error_code = this.error_code,
                    error_message = this.error_message,
                };
            }
        }
    }
}
