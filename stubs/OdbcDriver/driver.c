/* Stand-in for the SQL Server ODBC driver, registered as "SQL SERVER" with unixODBC: it knows only
 * how to browse. SQLBrowseConnect asks the SQL Browser on 127.0.0.1:1434 for its instances and
 * answers with the list of servers and the keywords still needed. */
#include <sql.h>
#include <sqlext.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <sys/socket.h>
#include <sys/time.h>

SQLRETURN SQLAllocHandle(SQLSMALLINT type, SQLHANDLE input, SQLHANDLE *output)
{
	*output = calloc(1, 16);
	return SQL_SUCCESS;
}

SQLRETURN SQLFreeHandle(SQLSMALLINT type, SQLHANDLE handle)
{
	free(handle);
	return SQL_SUCCESS;
}

SQLRETURN SQLSetEnvAttr(SQLHENV env, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
	return SQL_SUCCESS;
}

SQLRETURN SQLSetConnectAttr(SQLHDBC dbc, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
	return SQL_SUCCESS;
}

SQLRETURN SQLDisconnect(SQLHDBC dbc)
{
	return SQL_SUCCESS;
}

/* Appends "HOST\INSTANCE" (just HOST for the default instance) for each entry of a browser reply. */
static void add_servers(char *reply, char *servers, size_t size)
{
	char *entry = reply;
	while (entry && *entry) {
		char *host = strstr(entry, "ServerName;"), *instance = strstr(entry, "InstanceName;");
		char *end = strstr(entry, ";;");
		if (!host || !instance)
			break;
		host += strlen("ServerName;");
		instance += strlen("InstanceName;");
		char name[512];
		int hl = (int)strcspn(host, ";"), il = (int)strcspn(instance, ";");
		if (il == 11 && strncmp(instance, "MSSQLSERVER", 11) == 0)
			snprintf(name, sizeof name, "%.*s", hl, host);
		else
			snprintf(name, sizeof name, "%.*s\\%.*s", hl, host, il, instance);
		if (*servers)
			strncat(servers, ",", size - strlen(servers) - 1);
		strncat(servers, name, size - strlen(servers) - 1);
		entry = end ? end + 2 : NULL;
	}
}

SQLRETURN SQLBrowseConnect(SQLHDBC dbc, SQLCHAR *in, SQLSMALLINT inLength, SQLCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLength)
{
	char servers[4096] = "", reply[8192];
	int s = socket(AF_INET, SOCK_DGRAM, 0);
	struct timeval timeout = { 1, 0 };
	struct sockaddr_in browser = { 0 };
	browser.sin_family = AF_INET;
	browser.sin_port = htons(1434);
	browser.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	setsockopt(s, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
	unsigned char request = 2;
	sendto(s, &request, 1, 0, (struct sockaddr *)&browser, sizeof browser);
	ssize_t n = recv(s, reply, sizeof reply - 1, 0);
	close(s);
	if (n > 3 && reply[0] == 5) {
		reply[n] = 0;
		add_servers(reply + 3, servers, sizeof servers);
	}
	char result[8192];
	int length = snprintf(result, sizeof result, "SERVER:Server={%s};UID:Login ID=?;PWD:Password=?;*APP:AppName=?;*WSID:WorkStation ID=?", servers);
	if (out && outMax > 0)
		snprintf((char *)out, outMax, "%s", result);
	if (outLength)
		*outLength = (SQLSMALLINT)length;
	return SQL_NEED_DATA;
}
