-- DSDM's local database (shared with the scraping engine DSSM), created from this script beside
-- DSDM.db when that file does not exist yet. DSDM stores the jobs in SCRAP_INPUT; DSSM writes
-- each job's result columns there and its collected rows in SCRAP_OUTPUT_<deal_type>.
CREATE TABLE IF NOT EXISTS SCRAP_INPUT (
  scrap_no TEXT, grouping_id TEXT, company_code TEXT, cb_type TEXT, service_type TEXT, cb_code TEXT, search_type TEXT,
  certification_type TEXT, login_id TEXT, login_password TEXT, certification_name TEXT, certification_password TEXT, usb_pin_no TEXT,
  deal_type TEXT, cb_no TEXT, start_date TEXT, end_date TEXT, cb_password TEXT, biz_no TEXT,
  flag1 TEXT, flag2 TEXT, flag3 TEXT, category_type TEXT, request_seq_no TEXT,
  error_yn TEXT, error_code TEXT, error_message TEXT, scrap_count INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_11 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_21 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_712 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_712_P (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_715 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_715_P (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_731 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_732 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_734 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_735 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
CREATE TABLE IF NOT EXISTS SCRAP_OUTPUT_818 (scrap_no TEXT, company_code TEXT, seq_no INTEGER, deal_date TEXT, biz_no TEXT, amount INTEGER);
