/*
 * Stand-in for the SWMM 5.0 engine library (SWMM.dll with the extended exports bound by
 * 003 SWMMEngineDLLAccess), built as libSWMM.so. It reads the .inp it is opened with
 * (options, junctions, outfalls, storage units, subcatchments, conduits, pumps, weirs,
 * orifices, outlets, cross-sections, coordinates, pollutants), routes flows with a simple
 * explicit volume balance (conduits limited by their Manning full-flow capacity), takes the
 * exchange values set through the API, and writes a text report (.rpt) and a SWMM 5.0 binary
 * output (.out/.swm) on swmm_end.
 * Nodes are numbered from 0 in [COORDINATES] order; links are conduits, pumps, weirs,
 * orifices, outlets. Node types: 0 junction, 1 outfall, 2 storage.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <ctype.h>
#include <unistd.h>

#define MAXNAME 25
#define MAXTOK 40

typedef struct {
    char name[MAXNAME];
    int type;
    double invert, maxDepth, surDepth, initDepth;
    double x, y; int hasXY;
    double fixedStage; int hasStage;
    double volume, depth;
    double potentialInflow, pondedDepth, lateralInflow, xsectInflow, downstreamLevel; int hasDownstream;
    double taken, flooding, outflow, totalInflow;
    double maxDepthSeen, floodVolume, outVolume;
} Node;

typedef struct {
    char name[MAXNAME];
    int kind;              /* 0 conduit 1 pump 2 weir 3 orifice 4 outlet */
    int n1, n2;
    double length, rough, off1, off2;
    int shape; double g1, g2, g3, g4; int barrels;
    double capacity, fullArea;
    double flow, maxFlow;
} Link;

typedef struct { char name[MAXNAME]; double area; } Subcatch;

static Node *nodes; static int nNodes;
static Link *links; static int nLinks;
static Subcatch *subs; static int nSubs;
static char (*polluts)[MAXNAME]; static int nPolluts;
static int nOutfalls;
static char title[1024];
static int flowUnits = 0;
static double startDT, endDT, reportStartDT;   /* days since 12/30/1899 */
static double routeStep = 20, reportStep = 900;  /* seconds */
static double elapsedSec, nextReportSec;
static char rptFile[1024], outFile[1024];
static int saveResults, started;
static float *results; static int nPeriods, capPeriods;

/* ---------- dates ---------- */
static long daysFromCivil(int y, int m, int d)
{
    y -= m <= 2;
    long era = (y >= 0 ? y : y - 399) / 400;
    long yoe = y - era * 400;
    long doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    long doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
    return era * 146097 + doe - 719468;
}
static void civilFromDays(long z, int *y, int *m, int *d)
{
    z += 719468;
    long era = (z >= 0 ? z : z - 146096) / 146097;
    long doe = z - era * 146097;
    long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    long yy = yoe + era * 400;
    long doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    long mp = (5 * doy + 2) / 153;
    *d = (int)(doy - (153 * mp + 2) / 5 + 1);
    *m = (int)(mp < 10 ? mp + 3 : mp - 9);
    *y = (int)(yy + (*m <= 2));
}
static const long EPOCH_1899 = -25569; /* daysFromCivil(1899,12,30) */

static double parseDate(const char *s)
{
    int m = 1, d = 1, y = 2000;
    if (sscanf(s, "%d/%d/%d", &m, &d, &y) != 3) sscanf(s, "%d-%d-%d", &m, &d, &y);
    return (double)(daysFromCivil(y, m, d) - EPOCH_1899);
}
static double parseTime(const char *s)   /* seconds: HH:MM[:SS] or decimal seconds/hours */
{
    int h = 0, mi = 0, se = 0;
    if (strchr(s, ':')) { sscanf(s, "%d:%d:%d", &h, &mi, &se); return h * 3600.0 + mi * 60.0 + se; }
    return atof(s);
}
static void formatDate(double dt, char *date, char *time)
{
    long days = (long)floor(dt + 1e-9);
    long secs = (long)floor((dt - days) * 86400.0 + 0.5);
    if (secs >= 86400) { days++; secs -= 86400; }
    int y, m, d;
    civilFromDays(days + EPOCH_1899, &y, &m, &d);
    if (date) sprintf(date, "%02d/%02d/%04d", m, d, y);
    if (time) sprintf(time, "%02ld:%02ld:%02ld", secs / 3600, (secs / 60) % 60, secs % 60);
}

/* ---------- input ---------- */
static int findNode(const char *name)
{
    for (int i = 0; i < nNodes; i++) if (strcmp(nodes[i].name, name) == 0) return i;
    return -1;
}
static int findLink(const char *name)
{
    for (int i = 0; i < nLinks; i++) if (strcmp(links[i].name, name) == 0) return i;
    return -1;
}
static Node *addNode(const char *name, int type)
{
    nodes = realloc(nodes, sizeof(Node) * (nNodes + 1));
    Node *n = &nodes[nNodes++];
    memset(n, 0, sizeof(Node));
    strncpy(n->name, name, MAXNAME - 1);
    n->type = type;
    return n;
}
static int tokenize(char *line, char **tok)
{
    char *c = strchr(line, ';');
    if (c) *c = 0;
    int n = 0;
    for (char *t = strtok(line, " \t\r\n"); t && n < MAXTOK; t = strtok(NULL, " \t\r\n")) tok[n++] = t;
    return n;
}
static int shapeCode(const char *s)
{
    static const char *names[] = { "DUMMY", "CIRCULAR", "FILLED_CIRCULAR", "RECT_CLOSED", "RECT_OPEN", "TRAPEZOIDAL",
        "TRIANGULAR", "PARABOLIC", "POWER", "RECT_TRIANGULAR", "RECT_ROUND", "MODBASKETHANDLE", "HORIZ_ELLIPSE",
        "VERT_ELLIPSE", "ARCH", "EGG", "HORSESHOE", "GOTHIC", "CATENARY", "SEMIELLIPTICAL", "BASKETHANDLE",
        "SEMICIRCULAR", "IRREGULAR", "CUSTOM", "FORCE_MAIN" };
    for (int i = 0; i < 25; i++) if (strcasecmp(s, names[i]) == 0) return i;
    return 1;
}

static void resetAll(void)
{
    free(nodes); free(links); free(subs); free(polluts); free(results);
    nodes = NULL; links = NULL; subs = NULL; polluts = NULL; results = NULL;
    nNodes = nLinks = nSubs = nPolluts = nOutfalls = 0;
    nPeriods = capPeriods = 0;
    title[0] = 0; flowUnits = 0; started = 0; saveResults = 0;
    startDT = endDT = reportStartDT = -1;
    routeStep = 20; reportStep = 900; elapsedSec = 0;
}

static int readInput(const char *path)
{
    FILE *f = fopen(path, "r");
    if (!f) return 303;
    char line[4096], section[64] = "";
    char *tok[MAXTOK];
    double sd = -1, st = 0, ed = -1, et = 0, rsd = -1, rst = -1;
    /* nodes may be listed in [COORDINATES] before their own section: keep the order apart */
    char (*coordNames)[MAXNAME] = NULL; double *cx = NULL, *cy = NULL; int nCoords = 0;
    while (fgets(line, sizeof line, f)) {
        char *p = line; while (isspace((unsigned char)*p)) p++;
        if (*p == '[') { sscanf(p, "[%63[^]]", section); for (char *c = section; *c; c++) *c = toupper(*c); continue; }
        if (strcmp(section, "TITLE") == 0) {
            if (!title[0] && *p && *p != ';') { strncpy(title, p, sizeof title - 1); title[strcspn(title, "\r\n")] = 0; }
            continue;
        }
        int n = tokenize(line, tok);
        if (n == 0) continue;
        if (strcmp(section, "OPTIONS") == 0 && n >= 2) {
            if (!strcasecmp(tok[0], "FLOW_UNITS")) {
                const char *u[] = { "CFS", "GPM", "MGD", "CMS", "LPS", "MLD" };
                for (int i = 0; i < 6; i++) if (!strcasecmp(tok[1], u[i])) flowUnits = i;
            }
            else if (!strcasecmp(tok[0], "START_DATE")) sd = parseDate(tok[1]);
            else if (!strcasecmp(tok[0], "START_TIME")) st = parseTime(tok[1]);
            else if (!strcasecmp(tok[0], "END_DATE")) ed = parseDate(tok[1]);
            else if (!strcasecmp(tok[0], "END_TIME")) et = parseTime(tok[1]);
            else if (!strcasecmp(tok[0], "REPORT_START_DATE")) rsd = parseDate(tok[1]);
            else if (!strcasecmp(tok[0], "REPORT_START_TIME")) rst = parseTime(tok[1]);
            else if (!strcasecmp(tok[0], "REPORT_STEP")) reportStep = parseTime(tok[1]);
            else if (!strcasecmp(tok[0], "ROUTING_STEP")) routeStep = parseTime(tok[1]);
        }
        else if (strcmp(section, "JUNCTIONS") == 0 && n >= 2) {
            Node *nd = addNode(tok[0], 0);
            nd->invert = atof(tok[1]);
            if (n > 2) nd->maxDepth = atof(tok[2]);
            if (n > 3) nd->initDepth = atof(tok[3]);
            if (n > 4) nd->surDepth = atof(tok[4]);
        }
        else if (strcmp(section, "OUTFALLS") == 0 && n >= 2) {
            Node *nd = addNode(tok[0], 1);
            nd->invert = atof(tok[1]);
            if (n > 3 && !strcasecmp(tok[2], "FIXED")) { nd->fixedStage = atof(tok[3]); nd->hasStage = 1; }
            nOutfalls++;
        }
        else if (strcmp(section, "STORAGE") == 0 && n >= 2) {
            Node *nd = addNode(tok[0], 2);
            nd->invert = atof(tok[1]);
            if (n > 2) nd->maxDepth = atof(tok[2]);
            if (n > 3) nd->initDepth = atof(tok[3]);
        }
        else if (strcmp(section, "SUBCATCHMENTS") == 0 && n >= 4) {
            subs = realloc(subs, sizeof(Subcatch) * (nSubs + 1));
            memset(&subs[nSubs], 0, sizeof(Subcatch));
            strncpy(subs[nSubs].name, tok[0], MAXNAME - 1);
            subs[nSubs++].area = atof(tok[3]);
        }
        else if (strcmp(section, "POLLUTANTS") == 0) {
            polluts = realloc(polluts, MAXNAME * (nPolluts + 1));
            memset(polluts[nPolluts], 0, MAXNAME);
            strncpy(polluts[nPolluts++], tok[0], MAXNAME - 1);
        }
        else if (n >= 3 && (!strcmp(section, "CONDUITS") || !strcmp(section, "PUMPS") || !strcmp(section, "WEIRS")
                            || !strcmp(section, "ORIFICES") || !strcmp(section, "OUTLETS"))) {
            links = realloc(links, sizeof(Link) * (nLinks + 1));
            Link *l = &links[nLinks++];
            memset(l, 0, sizeof(Link));
            strncpy(l->name, tok[0], MAXNAME - 1);
            l->kind = !strcmp(section, "CONDUITS") ? 0 : !strcmp(section, "PUMPS") ? 1 : !strcmp(section, "WEIRS") ? 2
                    : !strcmp(section, "ORIFICES") ? 3 : 4;
            l->n1 = -1; l->n2 = -1;
            l->length = l->kind == 0 && n > 3 ? atof(tok[3]) : 0;
            l->rough = l->kind == 0 && n > 4 ? atof(tok[4]) : 0;
            l->off1 = l->kind == 0 && n > 5 ? atof(tok[5]) : 0;
            l->off2 = l->kind == 0 && n > 6 ? atof(tok[6]) : 0;
            l->barrels = 1;
            l->n1 = findNode(tok[1]);
            l->n2 = findNode(tok[2]);
            if (l->n1 < 0 || l->n2 < 0) { fclose(f); free(coordNames); free(cx); free(cy); return 203; }
        }
        else if (strcmp(section, "XSECTIONS") == 0 && n >= 3) {
            int k = findLink(tok[0]);
            if (k >= 0) {
                Link *l = &links[k];
                l->shape = shapeCode(tok[1]);
                l->g1 = atof(tok[2]);
                if (n > 3) l->g2 = atof(tok[3]);
                if (n > 4) l->g3 = atof(tok[4]);
                if (n > 5) l->g4 = atof(tok[5]);
                if (n > 6 && atoi(tok[6]) > 0) l->barrels = atoi(tok[6]);
            }
        }
        else if (strcmp(section, "COORDINATES") == 0 && n >= 3) {
            coordNames = realloc(coordNames, MAXNAME * (nCoords + 1));
            cx = realloc(cx, sizeof(double) * (nCoords + 1));
            cy = realloc(cy, sizeof(double) * (nCoords + 1));
            memset(coordNames[nCoords], 0, MAXNAME);
            strncpy(coordNames[nCoords], tok[0], MAXNAME - 1);
            cx[nCoords] = atof(tok[1]); cy[nCoords] = atof(tok[2]);
            nCoords++;
        }
    }
    fclose(f);

    /* renumber nodes: [COORDINATES] order first, then nodes without coordinates */
    Node *sorted = malloc(sizeof(Node) * (nNodes ? nNodes : 1));
    int *newIndex = malloc(sizeof(int) * (nNodes ? nNodes : 1));
    for (int i = 0; i < nNodes; i++) newIndex[i] = -1;
    int k = 0;
    for (int c = 0; c < nCoords; c++) {
        int i = findNode(coordNames[c]);
        if (i < 0 || newIndex[i] >= 0) continue;
        nodes[i].x = cx[c]; nodes[i].y = cy[c]; nodes[i].hasXY = 1;
        newIndex[i] = k; sorted[k++] = nodes[i];
    }
    for (int i = 0; i < nNodes; i++) if (newIndex[i] < 0) { newIndex[i] = k; sorted[k++] = nodes[i]; }
    for (int l = 0; l < nLinks; l++) { links[l].n1 = newIndex[links[l].n1]; links[l].n2 = newIndex[links[l].n2]; }
    free(nodes); nodes = sorted; free(newIndex);
    free(coordNames); free(cx); free(cy);

    /* links: conduits, pumps, weirs, orifices, outlets (stable) */
    Link *ordered = malloc(sizeof(Link) * (nLinks ? nLinks : 1));
    k = 0;
    for (int kind = 0; kind < 5; kind++)
        for (int l = 0; l < nLinks; l++) if (links[l].kind == kind) ordered[k++] = links[l];
    free(links); links = ordered;

    if (sd < 0) return 191;
    startDT = sd + st / 86400.0;
    endDT = (ed < 0 ? sd : ed) + et / 86400.0;
    reportStartDT = (rsd < 0 ? sd : rsd) + (rst < 0 ? st : rst) / 86400.0;
    if (endDT <= startDT || routeStep <= 0 || reportStep <= 0) return 191;
    return 0;
}

/* ---------- hydraulics ---------- */
static const double unitFactor[6] = { 1.0, 448.831, 0.646317, 1.0, 1000.0, 86.4 };
static int isUS(void) { return flowUnits < 3; }
static double nodeArea(void) { return isUS() ? 12.566 : 1.167; }

static void fullSection(Link *l, double *area, double *radius)
{
    double h = l->g1, w = l->g2, A, P;
    switch (l->shape) {
    case 3: A = h * w; P = 2 * (h + w); break;
    case 4: A = h * w; P = w + 2 * h; break;
    case 5: A = h * (w + h * (l->g3 + l->g4) / 2); P = w + h * (sqrt(1 + l->g3 * l->g3) + sqrt(1 + l->g4 * l->g4)); break;
    case 6: A = h * w / 2; P = 2 * sqrt(h * h + w * w / 4); break;
    default: A = M_PI * h * h / 4; P = M_PI * h; break;
    }
    *area = A; *radius = P > 0 ? A / P : 0;
}

static void prepareNetwork(void)
{
    for (int i = 0; i < nNodes; i++) {
        Node *n = &nodes[i];
        if (n->maxDepth <= 0)
            for (int l = 0; l < nLinks; l++)
                if ((links[l].n1 == i || links[l].n2 == i) && links[l].g1 > n->maxDepth) n->maxDepth = links[l].g1;
        n->volume = n->initDepth * nodeArea();
        n->depth = n->initDepth;
    }
    for (int l = 0; l < nLinks; l++) {
        Link *k = &links[l];
        if (k->kind != 0) { k->capacity = 1e30; continue; }
        double A, R;
        fullSection(k, &A, &R);
        double drop = nodes[k->n1].invert + k->off1 - nodes[k->n2].invert - k->off2;
        double s = k->length > 0 ? drop / k->length : 0.001;
        if (s < 0.001) s = 0.001;
        double n = k->rough > 0 ? k->rough : 0.013;
        k->fullArea = A * k->barrels;
        k->capacity = (isUS() ? 1.486 : 1.0) / n * A * pow(R, 2.0 / 3.0) * sqrt(s) * k->barrels;
    }
}

static int nodeVars(void) { return 6 + nPolluts; }
static int linkVars(void) { return 5 + nPolluts; }
static int subVars(void) { return 6 + nPolluts; }
#define SYSVARS 14
static int rowSize(void) { return nSubs * subVars() + nNodes * nodeVars() + nLinks * linkVars() + SYSVARS; }

static double nodeLevel(Node *n)
{
    if (n->type == 1) {
        if (n->hasDownstream) return n->downstreamLevel;
        if (n->hasStage) return n->fixedStage;
        return n->invert;
    }
    return n->invert + n->depth;
}

static void saveRow(void)
{
    if (nPeriods == capPeriods) {
        capPeriods = capPeriods ? capPeriods * 2 : 64;
        results = realloc(results, sizeof(float) * rowSize() * capPeriods);
    }
    float *r = results + (size_t)nPeriods * rowSize();
    memset(r, 0, sizeof(float) * rowSize());
    r += nSubs * subVars();
    double uf = unitFactor[flowUnits], flood = 0, outflow = 0, lateral = 0, stored = 0;
    for (int i = 0; i < nNodes; i++, r += nodeVars()) {
        Node *n = &nodes[i];
        r[0] = (float)n->depth;
        r[1] = (float)nodeLevel(n);
        r[2] = (float)n->volume;
        r[3] = (float)((n->lateralInflow + n->xsectInflow + n->taken) * uf);
        r[4] = (float)(n->totalInflow * uf);
        r[5] = (float)(n->type == 1 ? 0 : n->flooding * uf);
        flood += n->type == 1 ? 0 : n->flooding; outflow += n->type == 1 ? n->outflow : 0;
        lateral += n->lateralInflow + n->xsectInflow + n->taken; stored += n->volume;
    }
    for (int l = 0; l < nLinks; l++, r += linkVars()) {
        Link *k = &links[l];
        double frac = k->kind == 0 && k->capacity > 0 ? k->flow / k->capacity : 0;
        r[0] = (float)(k->flow * uf);
        r[1] = (float)(k->g1 * frac);
        r[2] = (float)(k->kind == 0 && k->fullArea > 0 && frac > 0 ? k->flow / (k->fullArea * frac) : 0);
        r[3] = 0;
        r[4] = (float)frac;
    }
    r[9] = (float)(lateral * uf); r[10] = (float)(flood * uf); r[11] = (float)(outflow * uf); r[12] = (float)stored;
    nPeriods++;
}

static void routeStepOnce(double dt)
{
    double A = nodeArea();
    for (int i = 0; i < nNodes; i++) {
        Node *n = &nodes[i];
        /* a full junction takes no more water from the surface */
        n->taken = (n->type != 1 && n->maxDepth > 0 && n->depth >= n->maxDepth) ? 0 : n->potentialInflow;
        if (n->taken < 0) n->taken = 0;
        n->totalInflow = n->taken + n->lateralInflow + n->xsectInflow;
        n->volume += n->totalInflow * dt;
        n->flooding = 0; n->outflow = 0;
    }
    for (int l = 0; l < nLinks; l++) {
        Link *k = &links[l];
        Node *up = &nodes[k->n1], *dn = &nodes[k->n2];
        double q = up->volume / dt;
        if (q > k->capacity) q = k->capacity;
        if (q < 0) q = 0;
        k->flow = q;
        if (q > k->maxFlow) k->maxFlow = q;
        up->volume -= q * dt;
        dn->volume += q * dt;
        dn->totalInflow += q;
    }
    for (int i = 0; i < nNodes; i++) {
        Node *n = &nodes[i];
        if (n->type == 1) {
            n->outflow = n->volume / dt; n->outVolume += n->volume; n->volume = 0; n->depth = 0;
            continue;
        }
        n->depth = n->volume / A;
        double top = n->maxDepth > 0 ? n->maxDepth + n->surDepth : 1e30;
        if (n->depth > top) {
            n->flooding = (n->depth - top) * A / dt;
            n->floodVolume += (n->depth - top) * A;
            n->depth = top; n->volume = top * A;
        }
        n->outflow = n->flooding;
        if (n->depth > n->maxDepthSeen) n->maxDepthSeen = n->depth;
    }
}

/* ---------- output files ---------- */
static void writeIDs(FILE *f, const char *s)
{
    int len = (int)strlen(s);
    fwrite(&len, 4, 1, f); fwrite(s, 1, len, f);
}
static void writeInts(FILE *f, int n, int first) { for (int i = 0; i < n; i++) { int v = first + i; fwrite(&v, 4, 1, f); } }

static int writeBinary(void)
{
    FILE *f = fopen(outFile, "wb");
    if (!f) return 303;
    int magic = 516114522, version = 50018;
    int head[7] = { magic, version, flowUnits, nSubs, nNodes, nLinks, nPolluts };
    fwrite(head, 4, 7, f);
    int idPos = (int)ftell(f);
    for (int i = 0; i < nSubs; i++) writeIDs(f, subs[i].name);
    for (int i = 0; i < nNodes; i++) writeIDs(f, nodes[i].name);
    for (int i = 0; i < nLinks; i++) writeIDs(f, links[i].name);
    for (int i = 0; i < nPolluts; i++) writeIDs(f, polluts[i]);
    for (int i = 0; i < nPolluts; i++) { int mg = 0; fwrite(&mg, 4, 1, f); }
    int inputPos = (int)ftell(f);
    int one = 1, area = 1; fwrite(&one, 4, 1, f); fwrite(&area, 4, 1, f);
    for (int i = 0; i < nSubs; i++) { float a = (float)subs[i].area; fwrite(&a, 4, 1, f); }
    int nodeCodes[4] = { 3, 0, 2, 3 }; fwrite(nodeCodes, 4, 4, f);
    for (int i = 0; i < nNodes; i++) {
        float v[3] = { (float)nodes[i].type, (float)nodes[i].invert, (float)nodes[i].maxDepth };
        fwrite(v, 4, 3, f);
    }
    int linkCodes[6] = { 5, 0, 4, 4, 3, 5 }; fwrite(linkCodes, 4, 6, f);
    for (int l = 0; l < nLinks; l++) {
        int type = links[l].kind == 0 ? 0 : links[l].kind + 0;
        float v[4] = { (float)links[l].off1, (float)links[l].off2, (float)links[l].g1, (float)links[l].length };
        fwrite(&type, 4, 1, f); fwrite(v, 4, 4, f);
    }
    int c = subVars(); fwrite(&c, 4, 1, f); writeInts(f, c, 0);
    c = nodeVars(); fwrite(&c, 4, 1, f); writeInts(f, c, 0);
    c = linkVars(); fwrite(&c, 4, 1, f); writeInts(f, c, 0);
    c = SYSVARS; fwrite(&c, 4, 1, f); writeInts(f, c, 0);
    double sdate = reportStartDT; fwrite(&sdate, 8, 1, f);
    int step = (int)(reportStep + 0.5); fwrite(&step, 4, 1, f);
    int outputPos = (int)ftell(f);
    for (int p = 0; p < nPeriods; p++) {
        double date = reportStartDT + (p + 1) * reportStep / 86400.0;
        fwrite(&date, 8, 1, f);
        fwrite(results + (size_t)p * rowSize(), 4, rowSize(), f);
    }
    int tail[6] = { idPos, inputPos, outputPos, nPeriods, 0, magic };
    fwrite(tail, 4, 6, f);
    fclose(f);
    return 0;
}

static int writeReport(void)
{
    FILE *f = fopen(rptFile, "w");
    if (!f) return 303;
    const char *units[] = { "CFS", "GPM", "MGD", "CMS", "LPS", "MLD" };
    char d1[16], t1[16], d2[16], t2[16];
    formatDate(startDT, d1, t1); formatDate(endDT, d2, t2);
    double uf = unitFactor[flowUnits];
    fprintf(f, "  STORM WATER MANAGEMENT MODEL - VERSION 5.0 (stand-in engine)\n\n  %s\n\n", title);
    fprintf(f, "  Flow Units ............... %s\n  Starting Date ............ %s %s\n  Ending Date .............. %s %s\n",
            units[flowUnits], d1, t1, d2, t2);
    fprintf(f, "  Routing Time Step ........ %.2f sec\n  Report Time Step ......... %.0f sec\n\n", routeStep, reportStep);
    fprintf(f, "  Element Count\n  Number of subcatchments ... %d\n  Number of nodes ........... %d\n  Number of links ........... %d\n  Number of pollutants ...... %d\n\n",
            nSubs, nNodes, nLinks, nPolluts);
    fprintf(f, "  Node Depth Summary\n  %-24s %12s %12s\n", "Node", "Max Depth", "Flood Vol");
    for (int i = 0; i < nNodes; i++) fprintf(f, "  %-24s %12.3f %12.3f\n", nodes[i].name, nodes[i].maxDepthSeen, nodes[i].floodVolume);
    fprintf(f, "\n  Outfall Loading Summary\n  %-24s %12s\n", "Outfall", "Volume");
    for (int i = 0; i < nNodes; i++) if (nodes[i].type == 1) fprintf(f, "  %-24s %12.3f\n", nodes[i].name, nodes[i].outVolume);
    fprintf(f, "\n  Link Flow Summary\n  %-24s %12s\n", "Link", "Max Flow");
    for (int l = 0; l < nLinks; l++) fprintf(f, "  %-24s %12.4f\n", links[l].name, links[l].maxFlow * uf);
    fprintf(f, "\n  Analysis ended; %d reporting periods.\n", nPeriods);
    fclose(f);
    return 0;
}

/* ---------- API ---------- */
int swmm_open(const char *inp, const char *rpt, const char *out)
{
    resetAll();
    /* relative names are resolved here, in the folder the input is opened from */
    char cwd[1024];
    if (!getcwd(cwd, sizeof cwd)) cwd[0] = 0;
    snprintf(rptFile, sizeof rptFile, "%s%s%s", rpt[0] == '/' ? "" : cwd, rpt[0] == '/' ? "" : "/", rpt);
    snprintf(outFile, sizeof outFile, "%s%s%s", out[0] == '/' ? "" : cwd, out[0] == '/' ? "" : "/", out);
    int err = readInput(inp);
    if (err) return err;
    FILE *f = fopen(rptFile, "w");
    if (!f) return 303;
    fclose(f);
    prepareNetwork();
    return 0;
}

int swmm_start(int save)
{
    if (startDT < 0) return 1;
    saveResults = save;
    elapsedSec = 0;
    nextReportSec = (reportStartDT - startDT) * 86400.0 + reportStep;
    started = 1;
    return 0;
}

int swmm_step(double *elapsedDays)
{
    if (!started) return 1;
    double total = (endDT - startDT) * 86400.0;
    if (elapsedSec >= total - 1e-6) { *elapsedDays = 0; return 0; }
    double dt = routeStep;
    if (elapsedSec + dt > total) dt = total - elapsedSec;
    routeStepOnce(dt);
    elapsedSec += dt;
    while (elapsedSec >= nextReportSec - 1e-6 && nextReportSec <= total + 1e-6) {
        if (nextReportSec > 0) saveRow();
        nextReportSec += reportStep;
    }
    *elapsedDays = elapsedSec >= total - 1e-6 ? 0 : elapsedSec / 86400.0;
    return 0;
}

int swmm_end(void)
{
    if (!started) return 1;
    started = 0;
    int err = writeReport();
    if (!err && saveResults) err = writeBinary();
    return err;
}

int swmm_report(void) { return 0; }
int swmm_close(void) { return 0; }

int swmm_run(const char *inp, const char *rpt, const char *out)
{
    int err = swmm_open(inp, rpt, out);
    if (!err) err = swmm_start(1);
    double t = 0;
    do { if (!err) err = swmm_step(&t); } while (!err && t > 0);
    if (!err) err = swmm_end();
    swmm_close();
    return err;
}

int swmm_getMassBalErr(float *runoff, float *flow, float *qual) { *runoff = 0; *flow = 0; *qual = 0; return 0; }
int swmm_getVersion(void) { return 50018; }

int swmm_getModelTitle(char *s) { strcpy(s, title); return 0; }
int swmm_getTimeLimits(char *sd, char *st, char *ed, char *et)
{
    if (startDT < 0) return 1;
    formatDate(startDT, sd, st);
    formatDate(endDT, ed, et);
    return 0;
}
int swmm_getRouteTimestep(double *dt) { *dt = routeStep; return 0; }
int swmm_getNumberOfNodes(int *n) { *n = nNodes; return 0; }
int swmm_getNumberOfOutfalls(int *n) { *n = nOutfalls; return 0; }

#define NODE_CHECK if (i < 0 || i >= nNodes) return 204
int swmm_getNodeType(int i, int *t) { NODE_CHECK; *t = nodes[i].type; return 0; }
int swmm_getNodeHasLateralInflow(int i, int *v) { NODE_CHECK; *v = nodes[i].lateralInflow != 0 || nodes[i].xsectInflow != 0; return 0; }
int swmm_getNodeName(int i, char *s) { NODE_CHECK; strcpy(s, nodes[i].name); return 0; }
int swmm_getNodeXSectionType(int i, int *t)
{
    NODE_CHECK;
    *t = 0;
    for (int l = 0; l < nLinks; l++)
        if (links[l].kind == 0 && (links[l].n1 == i || links[l].n2 == i)) { *t = links[l].shape; break; }
    return 0;
}
int swmm_getOutflowByNode(int i, double *v) { NODE_CHECK; *v = nodes[i].outflow; return 0; }
int swmm_getInflowByNode(int i, double *v) { NODE_CHECK; *v = nodes[i].taken; return 0; }
int swmm_getLevelByNode(int i, double *v) { NODE_CHECK; *v = nodeLevel(&nodes[i]); return 0; }
int swmm_setPondedWaterColumn(int i, double v) { NODE_CHECK; nodes[i].pondedDepth = v; return 0; }
int swmm_setStormWaterPotentialInflow(int i, double v) { NODE_CHECK; nodes[i].potentialInflow = v; return 0; }
int swmm_setLateralInflow(int i, double v) { NODE_CHECK; nodes[i].lateralInflow = v; return 0; }
int swmm_setOpenXSectionInflow(int i, double v) { NODE_CHECK; nodes[i].xsectInflow = v; return 0; }
int swmm_setDownstreamWaterLevel(int i, double v) { NODE_CHECK; nodes[i].downstreamLevel = v; nodes[i].hasDownstream = 1; return 0; }
int swmm_getNodeX(int i, double *v) { NODE_CHECK; *v = nodes[i].x; return 0; }
int swmm_getNodeY(int i, double *v) { NODE_CHECK; *v = nodes[i].y; return 0; }
int swmm_getCurrentRoutingTime(double *ms) { *ms = elapsedSec * 1000.0; return 0; }
