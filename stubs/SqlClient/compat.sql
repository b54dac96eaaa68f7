-- Stands in for SQL Server's built-in functions and operators that LANREVO's T-SQL uses
-- (System.Data.SqlClient carried to PostgreSQL through Npgsql; TSql.cs quotes the bare date part: DATEADD('DAY', ...)).

-- text that compares without regard to case, as SQL Server's default collation does (the schema's text columns)
CREATE EXTENSION IF NOT EXISTS citext;

-- GETDATE(): the local date and time (SQL Server's datetime keeps milliseconds)
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp
    LANGUAGE sql STABLE AS $$ SELECT localtimestamp(3) $$;

-- SQL Server's names for the date parts
CREATE OR REPLACE FUNCTION tsql_datepart_interval(part text) RETURNS interval
    LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE
        WHEN lower(part) IN ('year', 'yy', 'yyyy') THEN interval '1 year'
        WHEN lower(part) IN ('month', 'mm', 'm') THEN interval '1 month'
        WHEN lower(part) IN ('week', 'wk', 'ww') THEN interval '7 days'
        WHEN lower(part) IN ('day', 'dd', 'd') THEN interval '1 day'
        WHEN lower(part) IN ('hour', 'hh') THEN interval '1 hour'
        WHEN lower(part) IN ('minute', 'mi', 'n') THEN interval '1 minute'
        WHEN lower(part) IN ('second', 'ss', 's') THEN interval '1 second'
    END $$;

-- DATEADD(part, n, date)
CREATE OR REPLACE FUNCTION dateadd(part text, n double precision, d timestamp) RETURNS timestamp
    LANGUAGE sql IMMUTABLE AS $$ SELECT d + trunc(n)::bigint * tsql_datepart_interval(part) $$;

-- DATEDIFF(part, a, b): the number of part boundaries crossed from a to b
CREATE OR REPLACE FUNCTION datediff(part text, a timestamp, b timestamp) RETURNS integer
    LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE
        WHEN lower(part) IN ('year', 'yy', 'yyyy') THEN extract(year FROM b)::int - extract(year FROM a)::int
        WHEN lower(part) IN ('month', 'mm', 'm') THEN (extract(year FROM b)::int * 12 + extract(month FROM b)::int)
                                                 - (extract(year FROM a)::int * 12 + extract(month FROM a)::int)
        WHEN lower(part) IN ('hour', 'hh') THEN (extract(epoch FROM date_trunc('hour', b) - date_trunc('hour', a)) / 3600)::int
        WHEN lower(part) IN ('minute', 'mi', 'n') THEN (extract(epoch FROM date_trunc('minute', b) - date_trunc('minute', a)) / 60)::int
        ELSE b::date - a::date
    END $$;

-- '+' joining strings (NULL when either side is NULL, as in SQL Server)
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+'
                   AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
        CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
    END IF;
END $$;
