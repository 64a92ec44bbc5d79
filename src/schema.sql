-- The tables and procedures that GCommon.cs names, in PostgreSQL's dialect: PostgreSQL runs behind
-- the SQL Server stand-in, which turns EXECUTE name args into SELECT * FROM name(args). Each
-- procedure is a function of text arguments, in the order the calls send them, returning Msg rows.
CREATE SCHEMA it;
CREATE TABLE it.Users (UserID text PRIMARY KEY);
CREATE TABLE it.UsersDetail (UserID text, RoleID text);
CREATE TABLE it.UserRolesDetail (RoleID text, ModuleID text, Access text);
CREATE TABLE it.SystemSetting (Code text PRIMARY KEY, Value text);
CREATE TABLE Documents (TableName text, TransType text, DocNumber text, DocNumber2 text, DocNumber3 text,
    PrintCount int DEFAULT 0, IsInactive boolean DEFAULT false, IsHold boolean DEFAULT false,
    IsCancelled boolean DEFAULT false, IsClosed boolean DEFAULT false, UpdatedBy text, LastAction text);

-- One row saying what was done to doc when n documents changed; else two: what was not done, and why.
CREATE FUNCTION Outcome(doc text, did text, n bigint, place text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    SELECT doc || ' ' || did WHERE n > 0
    UNION ALL SELECT doc || ' not ' || did WHERE n = 0
    UNION ALL SELECT doc || ' not found in ' || place WHERE n = 0 $$;

-- doc2 and doc3 NULL: any job order parts.
CREATE FUNCTION sp_UpdateJOPrint(tbl text, doc text, factor text, doc2 text, doc3 text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    WITH u AS (UPDATE Documents SET PrintCount = PrintCount + factor::int
        WHERE TableName = tbl AND DocNumber = doc AND (doc2 IS NULL OR (DocNumber2 = doc2 AND DocNumber3 = doc3)) RETURNING 1)
    SELECT * FROM Outcome(doc, 'tagged printed', (SELECT count(*) FROM u), tbl) $$;

CREATE FUNCTION sp_UpdatePrint(tbl text, doc text, factor text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    SELECT * FROM sp_UpdateJOPrint(tbl, doc, factor, NULL, NULL) $$;

-- inactive or hold NULL: left as it is.
CREATE FUNCTION SetState(tbl text, doc text, usr text, act text, inactive boolean, hold boolean, did text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    WITH u AS (UPDATE Documents SET IsInactive = coalesce(inactive, IsInactive), IsHold = coalesce(hold, IsHold),
        UpdatedBy = usr, LastAction = act WHERE TableName = tbl AND DocNumber = doc RETURNING 1)
    SELECT * FROM Outcome(doc, did, (SELECT count(*) FROM u), tbl) $$;

CREATE FUNCTION sp_Activate(tbl text, doc text, usr text, act text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    SELECT * FROM SetState(tbl, doc, usr, act, false, NULL, 'activated') $$;
CREATE FUNCTION sp_Deactivate(tbl text, doc text, usr text, act text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    SELECT * FROM SetState(tbl, doc, usr, act, true, NULL, 'deactivated') $$;
CREATE FUNCTION sp_Hold(tbl text, doc text, usr text, act text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    SELECT * FROM SetState(tbl, doc, usr, act, NULL, true, 'held') $$;
CREATE FUNCTION sp_Unhold(tbl text, doc text, usr text, act text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    SELECT * FROM SetState(tbl, doc, usr, act, NULL, false, 'unheld') $$;

CREATE FUNCTION sp_Cancel(doc text, usr text, ttype text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    WITH u AS (UPDATE Documents SET IsCancelled = true, UpdatedBy = usr WHERE DocNumber = doc AND TransType = ttype RETURNING 1)
    SELECT * FROM Outcome(doc, 'cancelled', (SELECT count(*) FROM u), ttype) $$;

CREATE FUNCTION sp_FuncGroupClose(usr text, doc text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    WITH u AS (UPDATE Documents SET IsClosed = true, UpdatedBy = usr WHERE DocNumber = doc RETURNING TableName)
    SELECT TableName || ' ' || doc || ' closed' FROM u
    UNION ALL SELECT doc || ' not found' WHERE NOT EXISTS (SELECT FROM u) $$;

CREATE FUNCTION sp_SystemSetting(act text, setting text, doc text) RETURNS TABLE(Msg text) LANGUAGE sql AS $$
    SELECT Value FROM it.SystemSetting WHERE act = 'GET' AND Code = setting $$;
